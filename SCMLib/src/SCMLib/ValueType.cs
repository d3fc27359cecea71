namespace SCMLib
{
    /// <summary>
    /// Registry value types named in registry-change events (ELEntry's old and new value types).
    /// </summary>
    public enum ValueType
    {
        vtNONE = 0,
        REG_SZ,
        REG_EXPAND_SZ,
        REG_BINARY,
        REG_DWORD,
        REG_MULTI_SZ,
        REG_QWORD
    }
}

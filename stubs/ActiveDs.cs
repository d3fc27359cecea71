/*
 * Stand-in for ActiveDs, the COM interop of Active Directory Service Interfaces: the interfaces
 * through which a directory entry's native object (DirectoryEntry.NativeObject) is read. Only a
 * Windows ADSI provider hands out such objects; nothing here makes one.
 */
namespace ActiveDs
{
    public interface IADs
    {
        string Name { get; }
        object Get(string bstrName);
    }

    public interface IADsUser : IADs
    {
        string FullName { get; set; }
        bool AccountDisabled { get; set; }
        bool IsAccountLocked { get; set; }
    }
}

/// <summary>
/// The trigger-kind specific part of a scheduled-task trigger (TRIGGER_TYPE_UNION): days
/// interval, weeks interval and days of week, or days, weeks and months.
/// </summary>
struct ExtraInfo
{
    public ushort value1;
    public ushort value2;
    public ushort value3;

    public override string ToString()
    {
        return string.Format("{0}, {1}, {2}", value1, value2, value3);
    }
}

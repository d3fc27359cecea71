/// <summary>
/// Kind of a scheduled-task trigger (TASK_TRIGGER_TYPE).
/// </summary>
enum AuxInfo
{
    Once = 0,
    Daily = 1,
    Weekly = 2,
    MonthlyDate = 3,
    MonthlyDayOfWeek = 4,
    OnIdle = 5,
    AtSystemStart = 6,
    AtLogon = 7
}

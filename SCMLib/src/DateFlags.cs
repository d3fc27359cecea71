using System;

/// <summary>
/// Flags of a scheduled-task trigger period (TASK_TRIGGER rgFlags).
/// </summary>
[Flags]
enum DateFlags : uint
{
    None = 0,
    HasEndDate = 0x1,
    KillAtDurationEnd = 0x2,
    Disabled = 0x4
}

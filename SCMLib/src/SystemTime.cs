/*
 * Holds a date and time as eight 16-bit fields in the Win32 SYSTEMTIME order, for native interop,
 * with conversions to and from DateTime.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct SystemTime {
    public ushort Year;

    public ushort Month;

    public ushort DayOfWeek;

    public ushort Day;

    public ushort Hour;

    public ushort Minute;

    public ushort Second;

    public ushort Milliseconds;

    public SystemTime(System.DateTime time) {
        // Converted to local time first, so the fields always hold local values; a DateTime of
        // Unspecified kind is treated as UTC here.
        time = time.ToLocalTime();
        Year = System.Convert.ToUInt16(time.Year);
        Month = System.Convert.ToUInt16(time.Month);
        // The DayOfWeek enum's integer value is stored, with Sunday as 0.
        DayOfWeek = System.Convert.ToUInt16(time.DayOfWeek);
        Day = System.Convert.ToUInt16(time.Day);
        Hour = System.Convert.ToUInt16(time.Hour);
        Minute = System.Convert.ToUInt16(time.Minute);
        Second = System.Convert.ToUInt16(time.Second);
        Milliseconds = System.Convert.ToUInt16(time.Millisecond);
    }

    public static implicit operator System.DateTime(SystemTime time) {
        // A zero Year marks an empty value and maps to DateTime.MinValue instead of throwing.
        if (time.Year == 0) {
            return System.DateTime.MinValue;
        }

        // DayOfWeek is ignored here; out-of-range fields make the DateTime constructor throw.
        return new System.DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Milliseconds, System.DateTimeKind.Local);
    }
}

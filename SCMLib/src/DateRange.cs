/*
 * Stores a start date and time and an optional end date as separate unsigned fields, and converts
 * them to and from DateTime. A zero year marks a missing date, which is read back as
 * DateTime.MinValue for the start and DateTime.MaxValue for the end.
 */
using System;

struct DateRange
{
    public ushort reserved1;
    public ushort reserved2;
    public ushort startYear;
    public ushort startMonth;
    public ushort startDay;
    public ushort endYear;
    public ushort endMonth;
    public ushort endDay;
    public ushort startHour;
    public ushort startMinute;
    public uint flagsA;
    public uint flagsB;
    public DateFlags dateFlags;
    public AuxInfo auxInfo;
    public ExtraInfo extraInfo;
    public ushort reserved3;
    public ushort reserved4;

    public DateTime StartDateTime()
    {
        // With a zero start year, the other start fields are ignored.
        if (startYear == 0)
        {
            return DateTime.MinValue;
        }
        return new DateTime(startYear, startMonth, startDay, startHour, startMinute, 0);
    }

    public void SetStartDateTime(DateTime value)
    {
        if (value != DateTime.MinValue)
        {
            // Seconds and smaller units are dropped, so a start of 10:15:42 reads back as
            // 10:15:00.
            startYear = (ushort)value.Year;
            startMonth = (ushort)value.Month;
            startDay = (ushort)value.Day;
            startHour = (ushort)value.Hour;
            startMinute = (ushort)value.Minute;
            return;
        }
        startYear = startMonth = startDay = startHour = startMinute = 0;
    }

    public DateTime EndDateTime()
    {
        if (endYear != 0)
        {
            // Only the date is stored for the end, so the result is always at midnight.
            return new DateTime(endYear, endMonth, endDay);
        }
        return DateTime.MaxValue;
    }

    public void SetEndDateTime(DateTime value)
    {
        if (value != DateTime.MaxValue)
        {
            endYear = (ushort)value.Year;
            endMonth = (ushort)value.Month;
            endDay = (ushort)value.Day;
            // The HasEndDate flag is kept in step with whether an end date is stored.
            dateFlags |= DateFlags.HasEndDate;
            return;
        }
        endYear = endMonth = endDay = 0;
        dateFlags &= ~DateFlags.HasEndDate;
    }

    public override string ToString()
    {
        return Format("g");
    }

    public string Format(string format)
    {
        string period = StartDateTime().ToString(format);
        // The end is appended only when an end year is set, giving "start - end"; otherwise the
        // first field holds the start alone.
        string endText = endYear != 0 ? " - " + EndDateTime().ToString(format) : string.Empty;
        return string.Format("{0}; {1}; {2}; {3}; {4}; {5}",
            period + endText, extraInfo, dateFlags, flagsA, flagsB, auxInfo);
    }
}

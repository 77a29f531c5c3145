using System;

/// <summary>
/// Year/month/day date as three plain ints that the Unity inspector can edit; the point-in-time
/// counterpart of DateTimeUnityEditorSpan. The time of day is not kept.
/// </summary>
[Serializable]
public class DateTimeUnityEditor {
    public int year;
    public int month;
    public int day;

    public DateTimeUnityEditor() {
    }

    public DateTimeUnityEditor(DateTimeUnityEditor other) {
        year = other.year;
        month = other.month;
        day = other.day;
    }

    public DateTimeUnityEditor(DateTime dateTime) {
        year = dateTime.Year;
        month = dateTime.Month;
        day = dateTime.Day;
    }

    public DateTime SystemDateTime {
        get {
            // An unset field (zero) counts as the first possible year, month or day.
            return new DateTime(Math.Max(year, 1), Math.Max(month, 1), Math.Max(day, 1));
        }
    }
}

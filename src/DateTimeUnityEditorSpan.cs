/*
 * Serializable year, month and day span that converts to and from a TimeSpan using MathHelper's
 * day counts.
 */
using System;

[Serializable]
public class DateTimeUnityEditorSpan {
    public int year;
    public int month;
    public int day;

    public DateTimeUnityEditorSpan() {
    }

    public DateTimeUnityEditorSpan(DateTimeUnityEditorSpan other) {
        year = other.year;
        month = other.month;
        day = other.day;
    }

    public DateTimeUnityEditorSpan(int year, int month, int day) {
        this.year = year;
        this.month = month;
        this.day = day;
    }

    /// <summary>
    /// Splits whole days greedily: full years first, then full months from the rest, then the
    /// remaining days. Each step truncates, so fractions of a day are dropped.
    /// </summary>
    public DateTimeUnityEditorSpan(TimeSpan timeSpan) {
        double days = timeSpan.TotalDays;
        year = (int)(days / MathHelper.CnvYearToDays);
        days -= year * MathHelper.CnvYearToDays;

        month = (int)(days / MathHelper.CnvMonthToDays);
        day = (int)(days - month * MathHelper.CnvMonthToDays);
    }

    public DateTimeUnityEditorSpan(int day) {
        this.day = day;
    }

    public bool isZero() {
        return (year == 0 && month == 0 && day == 0);
    }

    public TimeSpan SystemTimeSpan {
        get {
            // Converts back with months counted as 30 days each.
            int days = year * MathHelper.CnvYearToDays + month * 30 + day;
            return new TimeSpan(days, 0, 0, 0);
        }
    }

    public override string ToString() {
        return year + "y / " + month + "m / " + day + "d";
    }
}

/// <summary>
/// Callbacks for passing time by ticks, minutes, hours and days, each getting an int count.
/// </summary>
public interface ITimeMinuteUpdateable
{
    void OnMinuteUpdate(int minutes);
}

public interface ITimeTickUpdateable
{
    void OnTickUpdate(int ticks);
}

public interface ITimeHourUpdateable
{
    void OnHourUpdate(int hours);
}

public interface ITimeDayUpdateable
{
    void OnDayUpdate(int days);
}

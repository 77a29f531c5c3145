/// <summary>
/// The interface for announcement.
/// </summary>
public interface IAnnouncer
{
    /// <summary>
    /// Identifies the source of an announcement.
    /// </summary>
    string AnnouncerId                      ();
    /// <summary>
    /// Returns whether the announcement was updated.
    /// </summary>
    bool UpdateAnnouncement                 (Announcement a);
}

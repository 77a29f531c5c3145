/// <summary>
/// The button an info dialog reports to its callback: Cancel for the No button or a close, OK for
/// the Yes button, Message for the middle one.
/// </summary>
public enum MessageBoxResult
{
    Cancel = 0,
    OK = 1,
    Message = 2
}

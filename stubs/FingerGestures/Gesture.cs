// Stand-in for the FingerGestures gesture events (Gesture, DragGesture, PinchGesture): plain data, raised only by a caller that feeds them.
public class Gesture
{
}

public class DragGesture : Gesture
{
}

public class PinchGesture : Gesture
{
    /// <summary>Change of the gap between the two fingers since the last event.</summary>
    public float Delta { get; set; }
}

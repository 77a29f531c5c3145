/// <summary>
/// An object with a position and a course (the direction it faces or moves in).
/// </summary>
public interface ICoursable : IPositionProvider, IDirectionProvider
{
}

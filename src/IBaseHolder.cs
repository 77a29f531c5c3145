/// <summary>
/// A component that holds a designer-set context, whatever its type.
/// </summary>
public interface IBaseHolder
{
    BaseContext GetContext();
}

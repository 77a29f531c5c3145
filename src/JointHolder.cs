/// <summary>
/// Scene holder for the designer-set JointContext.
/// </summary>
public class JointHolder : BaseHolder<JointContext>
{
}

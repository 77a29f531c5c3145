/// <summary>
/// Item holder for the designer-set CarriageContext.
/// </summary>
public class CarriageHolder : ItemHolder<CarriageContext>
{
}

/// <summary>
/// Empty holder that stores a CarriageSliderContext through the generic BaseHolder.
/// </summary>
public class CarriagesliderHolder : BaseHolder<CarriageSliderContext>
{
}

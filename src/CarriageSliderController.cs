/// <summary>
/// Empty controller that binds CarriageSlider, CarriageSliderView and CarriageSliderContext through
/// the generic BaseController.
/// </summary>
public class CarriageSliderController : BaseController<CarriageSlider, CarriageSliderView, CarriageSliderContext>
{
}

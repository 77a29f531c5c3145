/// <summary>
/// Item view that binds a Potion model to a PotionContext and adds no members of its own.
/// </summary>
public class PotionView : ItemView<Potion, PotionContext>
{
}

/// <summary>
/// Visitor set on an item holder as its Interactor, used to consume an IConsumable.
/// </summary>
public interface IInteractableVisitor
{
	void Consume(IConsumable potion);
}

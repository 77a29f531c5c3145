/// <summary>
/// Visitor accepted by IDamageable.CheckPenetration, with one Visit overload per damageable type,
/// the same set as IDamageableVisitor.
/// </summary>
public interface IPenetrableVisitor
{
	void Visit(Character character);
	void Visit(Transport transport);
	void Visit(Wall wall);
	void Visit(Floor floor);
	void Visit(Wheel wheel);
	void Visit(Boiler boiler);
	void Visit(Ground ground);
	void Visit(EconomyItem item);
	void Visit(Chest chest);
}

/// <summary>
/// Visitor passed to IDamageable.AcceptProjectile, with one Visit overload per damageable type:
/// characters, transport, walls, floors, wheels, boilers, ground, items and chests.
/// </summary>
public interface IDamageableVisitor
{
	void Visit(Character character);
	void Visit(Transport	character);
	void Visit(Wall wall);
	void Visit(Floor wall);
	void Visit(Wheel wheel);
	void Visit(Boiler boiler);
	void Visit(Ground ground);
	void Visit(EconomyItem item);
	void Visit(Chest chest);
}

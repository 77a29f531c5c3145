/// <summary>
/// Marker kinds; Coal shares Tender's value, so the two cannot be told apart at runtime.
/// </summary>
public enum MarkerType
{
	None,
	Character,
	Cargo,
	Tender,
	Turret,
	Device,
	Coal = Tender,
}

/// <summary>
/// Anything that can be destroyed through a single Destroy call.
/// </summary>
public interface IDestroyable
{
	void Destroy();
}

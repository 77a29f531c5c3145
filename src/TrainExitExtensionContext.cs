/// <summary>
/// Serializable context whose load methods build train exit logic and view objects, each
/// constructed from this context.
/// </summary>
[System.Serializable]
public class TrainExitExtensionContext : TacticalPointBaseExtensionContext
{
	public override TacticalPointBaseLogicExtension LoadExtension()
	{
		return new TrainExitExtensionLogic(this);
	}

	public override TacticalPointBaseViewExtension LoadView()
	{
		return new TrainExitExtensionView(this);
	}
}

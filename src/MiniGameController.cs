using UnityEngine;

/// <summary>
/// Binds a MiniGame model to its view and logs a coloured message on teardown.
/// </summary>
public class MiniGameController : BaseController<MiniGame, MiniGameView, MiniGameContext>
{
	protected override void OnDestroyController ()
	{
		Debug.Log("<color=green>MiniGameController.OnDestroyController</color>");
	}
}

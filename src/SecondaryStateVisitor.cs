/*
 * Maps secondary action states onto animator parameters. None, prepare-death, death and idle clear
 * Reloading. ReloadState sets Reloading with ReloadForce 0, and bow reloads set ReloadForce 1 plus
 * PrepareBowShot. Parameter hashes are computed once per visitor instance.
 */
using UnityEngine;

class SecondaryStateVisitor : BaseStateVisitor
{
	#region Fields
	private readonly int _reloading = Animator.StringToHash("Reloading");
	private readonly int _reloadForce = Animator.StringToHash("ReloadForce");
	private readonly int _prepareBow = Animator.StringToHash("PrepareBowShot");
	
	private readonly Animator _animationController;
	#endregion
	
	#region Constructors
	public SecondaryStateVisitor(Animator animationController)
	{
		_animationController = animationController;
	}
	#endregion
	
	#region Methods
	public void Update()
	{
	}
	
	public override void Visit(NoneState state)
	{
		_animationController.SetBool(_reloading, false);
	}
	
	public override void Visit(PrepareDeathState state)
	{
		_animationController.SetBool(_reloading, false);
	}
	
	public override void Visit(DeathState state)
	{
		_animationController.SetBool(_reloading, false);
	}
	
	public override void Visit(IdleState state)
	{
		_animationController.SetBool(_reloading, false);
	}

	public override void Visit(ReloadState state)
	{
        // ReloadForce tells the two reload visits apart: 0 here and 1 for bow reloads.
        _animationController.SetFloat(_reloadForce, 0.0f);
  		_animationController.SetBool(_reloading, true);
	}

	public override void Visit(BowReloadState state)
	{
        _animationController.SetFloat(_reloadForce, 1.0f);
		// Only this visit writes PrepareBowShot; the other visits leave it unchanged.
		_animationController.SetBool(_prepareBow, true);
		_animationController.SetBool(_reloading, true);
	}
	#endregion
}

/*
 * Serializable state tagged EState.None; Create hands out an instance only for the matching token,
 * otherwise null.
 */
using UnityEngine;

[System.Serializable]
public class NoneState : BaseState
{
	protected NoneState() : base(EState.None) { }

	public static NoneState Create(int token)
	{
		if (token == CreationToken)
			return new NoneState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}

}

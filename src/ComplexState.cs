/*
 * Combines two states into one whose Accept runs the primary, then the secondary, skipping a null
 * slot; Factory.WalkAndReload pairs the shared Walk and Reload this way.
 */
using System.Runtime.InteropServices;

public class ComplexState : BaseState
{
	private readonly BaseState _primaryState;
	private readonly BaseState _secondaryState;

	/// <summary>
	/// The InteropServices attributes make stateID an optional parameter that defaults to
	/// EState.Complex.
	/// </summary>
	protected ComplexState(BaseState primaryState, BaseState secondaryState,[Optional, DefaultParameterValueAttribute(EState.Complex)] EState stateID)
		:base(stateID)
	{
		_primaryState = primaryState;
		_secondaryState = secondaryState;
	}
	
	public static ComplexState Create(int token, BaseState stateA, BaseState stateB)
	{
		if (token == CreationToken)
			return new ComplexState(stateA, stateB, EState.Complex);
		
		return null;
	}
	
	
	public override void Accept(IStateVisitor visitor)
	{
		if(_primaryState != null)
			_primaryState.Accept(visitor);
		if(_secondaryState != null)
			_secondaryState.Accept(visitor);
	}
}

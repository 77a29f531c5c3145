/*
 * Saved tender state: the coal amount, copied either from another context or from a live Tender's
 * CoalMass.
 */
using System;

[Serializable]
public class TenderModifiersContext : BaseModifiersContext	
{
	public float coalAmount = 0;

	public TenderModifiersContext() { }

	public TenderModifiersContext(TenderModifiersContext reference) 
	{
		coalAmount = reference.coalAmount;	
	}

	public TenderModifiersContext(Tender reference) 
	{
		coalAmount = reference.CoalMass;	
	}
}

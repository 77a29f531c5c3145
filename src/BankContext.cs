/*
 * Serializable holder of a single bank reference, with no behavior of its own.
 */
using System;

[Serializable]
public class BankContext
{
	public BankRef bank;
}

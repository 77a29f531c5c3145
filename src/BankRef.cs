/*
 * Guid reference typed to Bank, constructible empty, by copy, or from an id.
 */
using System;

[Serializable]
public class BankRef : GuidRef<Bank>
{
	public BankRef()
	{
	}

	public BankRef(BankRef other) : base(other)
	{
	}

	public BankRef(string id) : base(id)
	{
	}
}

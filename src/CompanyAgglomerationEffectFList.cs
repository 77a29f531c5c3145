/*
 * Concrete serializable FancyList subclass holding CompanyAgglomerationEffect items, adding no
 * members.
 */
using System;

[Serializable]
public class CompanyAgglomerationEffectFList : FancyList<CompanyAgglomerationEffect>
{
	public CompanyAgglomerationEffectFList()
	{}
}

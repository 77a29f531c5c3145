/*
 * Pairs a bank guid with its owning organization; the copy constructor shares bankId but wraps the
 * organization in a new OrganizationRef.
 */
using System;
using UnityEngine;

[Serializable]
public class BankOrganizationContext
{
	public GuidContext bankId;

	public OrganizationRef organization;

	public BankOrganizationContext()
	{
	}

	public BankOrganizationContext(BankOrganizationContext other)
	{
		bankId = other.bankId;
		organization = new OrganizationRef(other.organization);
	}
}

/*
 * Serializable saved state of one bank, including its credit and deposit operations.
 */
using System;

[Serializable]
public class BankModifier
{
	public string name;

	public BankRef guidRef;

	public OrganizationRef owner;

	public BankOperationModifier creditModifier;

	public BankOperationModifier depositModirier;
}

/*
 * Serializable holder for an ordered array of precondition kinds forming a chain.
 */
using System;

[Serializable]
public class PreconditionsChainContext
{
    public EPreconditionKind[] preconditionChain;
}

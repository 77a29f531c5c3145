/*
 * Exception type that carries only a message, passed straight to the base Exception.
 */
using System;

public class AssertFailedException : Exception
{
	public AssertFailedException(string message)
		: base(message)
	{
	}
}

using System;

/// <summary>
/// Marks a string (or asset) field whose value is a path or id, not text to translate.
/// <br/>target: Field
/// </summary>
public class NonLocalizableAttribute : Attribute
{
}

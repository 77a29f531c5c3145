using System;

#pragma warning disable 169
#pragma warning disable 414

/// <summary>
/// Empty holder named after the file. The attribute classes below carry no data and no
/// AttributeUsage, so the compiler accepts them on any target. The "target" notes and tooltip texts
/// exist only in doc comments and bind nothing. Whatever reads these markers has to find them by
/// reflection and enforce the targets itself.
/// </summary>
internal class ContextEditorAttributes
{
}

/// <summary>
/// Show all Enum values in dropdown. Mark enum with this Attribute to avoid error "Invalid Type Exception" in editor.
/// <br/>target: EnumField
/// </summary>
public class EnumSelectorAttribute : Attribute
{
}

/// <summary>
/// Hide internal default Enum value. Should be mark with <c>EnumSelector</c>.
/// <br/>target: EnumField
/// </summary>
public class EnumNoneAttribute : Attribute
{
}

/// <summary>
/// Show parameters in a default context menu.
/// <br/>target: Context
/// </summary>
public class CommonAttribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// Tooltip: "Degree to which the high-rise objects grow from center to borders."
/// <br/>target: Field
/// </summary>
public class EValue1Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// Tooltip:
/// "Lower values create more clusters and  lower open spaces.
/// Higher values create a smaller number of divided areas and bigger open spaces."
/// <br/>target: Field
/// </summary>
public class EValue2Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// Tooltip:
/// "Higher values creates a higher number of isolated high-rise structures.
/// The smaller the value,  the fewer isolated structures will be generated."
/// <br/>target: Field
/// </summary>
public class EValue3Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// Tooltip:
/// "Defines the level of continuity of a city.
/// Lower value will create more discontinuities and more gaps between houses and clusters."
/// <br/>target: Field
/// </summary>
public class EValue4Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue5Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue6Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue7Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue8Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue9Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue10Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue11Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue12Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue13Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue14Attribute : Attribute
{
}

/// <summary>
/// Used as hints for hand-tuned parameters.
/// <br/>target: Field
/// </summary>
public class EValue15Attribute : Attribute
{
}

#pragma warning restore 169
#pragma warning restore 414

/// <summary>
/// NUnit's Assert with IsNotTrue, the name the tests use for IsFalse.
/// </summary>
public class Assert : NUnit.Framework.Assert
{
    public static void IsNotTrue(bool condition, string message = null, params object[] args)
    {
        IsFalse(condition, message, args);
    }
}

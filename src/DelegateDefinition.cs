/*
 * Declares shared callback signatures: a parameterless action, a by-ref value change keyed by an
 * int id, dialog results carrying a bool plus text, an int or a Person, and a bool-returning
 * check.
 */
using JetBrains.Annotations;


#region Action and Function
public delegate void DelegateRun();
#endregion

#region Ref
public delegate void ChangeValueDelegate<T>(int id, ref T value);
#endregion

#region DialogResult
public delegate void DialogResult(bool result);

public delegate void DialogResultText(bool result, string text);

public delegate void DialogResultInt(bool result, int value);

public delegate void DialogResultPerson(Person person);
#endregion

#region Check
public delegate bool CheckUIDelegate();
#endregion

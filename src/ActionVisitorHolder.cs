public static class ActionVisitorHolder
{
	private static IActionVisitor _previousActionVisitor;
	private static IActionVisitor _actionVisitor;
	private static IActionVisitor _defaultActionVisitor;
	
	public static IActionVisitor ActionVisitor { get { return _actionVisitor; } }

	/// <summary>
	/// OnExit is called on the visitor being replaced. The new visitor must not be null, because
	/// OnEnter is called on it.
	/// </summary>
	public static void SetActionVisitor(IActionVisitor actionVisitor)
	{
		_previousActionVisitor = _actionVisitor;
		if (_previousActionVisitor != null)
			_previousActionVisitor.OnExit();
		_actionVisitor = actionVisitor;
		_actionVisitor.OnEnter();
	}

	public static void SetDefaultActionVisitor(IActionVisitor defaultActionVisitor)
	{
		_defaultActionVisitor = defaultActionVisitor;
		// A new default is entered at once.
		ResetToDefault();
	}

	public static void ResetToDefault()
	{
		SetActionVisitor(_defaultActionVisitor);
	}
	

}

/// <summary>
/// Holds the active selection visitor and a default one as static state. Setting the default also
/// makes it current. ResetToDefault reverts the current visitor, and command visitors use it to end
/// themselves. Until a default is set, both stay null.
/// </summary>
public static class SelectionVisitorHolder {
    public static ISelectionVisitor CurrentSelectionVisitor { get { return _currentSelectionVisitor; } }

    private static ISelectionVisitor _currentSelectionVisitor;

    public static ISelectionVisitor DefaultSelectionVisitor { get { return _defaultSelectionVisitor; } }

    private static ISelectionVisitor _defaultSelectionVisitor;

    public static void SetSelectionVisitor( ISelectionVisitor visitor ) {
        _currentSelectionVisitor = visitor;
    }

    public static void SetDefaultSelectionVisitor( ISelectionVisitor visitor ) {
        _defaultSelectionVisitor = visitor;
        ResetToDefault();
    }

    public static void ResetToDefault() {
        SetSelectionVisitor( DefaultSelectionVisitor );
    }
}

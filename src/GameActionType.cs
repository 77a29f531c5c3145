/// <summary>
/// What a tutorial scenario step acts on.
/// </summary>
public enum GameActionType
{
    Common,
    TrainAction,
    PersonAction,
    UIAction,
    CarriageAction
}

/// <summary>
/// Interface and game-event sound cues, from purchases, wins and level-ups to dialog,
/// drag-and-drop, scrolling and alert sounds, each picked by name.
/// </summary>
public enum ESoundUI
{
    Purchase,
    GameWin,
    GameOver,
    TownClock,
    TakeLoot,
    Newspaper,
    LevelUp,
    AddWayPoint,
    Accident,
    CarriageBreakage,
    DragAndDrop,
    Select,
    ClickButton,
    ShowDialog,
    CloseDialog,
    ShowHidePanel,
    Scroll,
    DisabledScroll,
    PositiveAlert,
    NegativeAlert,
    ActivateQuest,
    Success,
}

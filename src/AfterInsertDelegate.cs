/// <summary>
/// Callback signature that takes one StationCarriageController and returns nothing.
/// </summary>
public delegate void AfterInsertDelegate(StationCarriageController carriage);

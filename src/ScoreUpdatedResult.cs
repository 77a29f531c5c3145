/// <summary>
/// Returns if online score can be updated to current user.
/// </summary>
/// <param name="result">If can be updated.</param>
public delegate void ScoreUpdatedResult(bool result);

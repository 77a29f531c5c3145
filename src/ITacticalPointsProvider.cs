/// <summary>
/// Looks up tactical points by kind, giving a random uri or a count, optionally limited by
/// fromLevel and toLevel.
/// </summary>
public interface ITacticalPointsProvider
{
    string GetRandomTpUriOfKind(ETacticalPointKind kind);
    int GetTpCountByKind(ETacticalPointKind kind);

    string GetRandomTpUriOfKind(ETacticalPointKind kind, int fromLevel, int toLevel);
    int GetTpCountByKind(ETacticalPointKind kind, int fromLevel, int toLevel);
}

/// <summary>
/// Usage conditions for game content, kept as a quest check list. It answers whether the content
/// fits the running game, a game level, the storyline or the sandbox; each question reads only
/// checks of one type.
/// </summary>
[System.Serializable]
public class GameUsage : QuestCheckList
{
    public GameUsage()
    {
    }

    public GameUsage(GameUsage other) : base(other)
    {
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool CanBeUsed
    {
        get
        {
            // No running game means nothing can be used; otherwise the base list's IsOk decides.
            if (Game.Instance == null)
                return false;

            return IsOk;
        }
    }

    /// <summary>
    /// A non-inverted GameLevelReached check passes when its level is at most gameLevel, an
    /// inverted one when it is above it; the first failure returns false. Example: level 5 with
    /// gameLevel 3 fails unless inverted. A check without an int value is logged and skipped.
    /// </summary>
    public bool CanBeUsedAtGamelevel(int gameLevel)
    {
        bool res = true;

        foreach (var check in checkList)
        {
            if (check.type != QuestCheck.Type.GameLevelReached)
                continue;

            var vv = check.walue.ByIndex<VValueInt>(0);
            if (vv == null)
            {
                Debug.LogError("Invalid vv");
                continue;
            }

            var level = vv.value;

            if (check.invert && (level <= gameLevel))
            {
                res = false;
                break;
            }
            if(!check.invert && (level > gameLevel))
            {
                res = false;
                break;
            }
        }

        return res;
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool CanBeUsedInStoryline
    {
        // Folds GameMode checks left to right from true, using the first bool; And can turn the
        // result false, Or can turn it true. With no GameMode checks the answer is true.
        get
        {
            bool ok = true;
            for (int i = 0; i < checkList.Count; ++i)
            {
                var check = checkList[i];
                if (check.type != QuestCheck.Type.GameMode)
                    continue;
                var vv = check.walue.ByIndex<VValueBool>(0);
                bool r = vv.value;
                if (check.invert)
                    r = !r;
                
                if (check.operation == QuestCheck.BoolOperation.And)
                    ok = ok & r;
                else
                    ok = ok | r;
            }

            return ok;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool CanBeUsedInSandbox
    {
        get
        {
            bool ok = true;
            for (int i = 0; i < checkList.Count; ++i)
            {
                var check = checkList[i];
                if (check.type != QuestCheck.Type.GameMode)
                    continue;
                // Same fold as the storyline check, but reading the second bool.
                var vv = check.walue.ByIndex<VValueBool>(1);
                bool r = vv.value;
                if (check.invert)
                    r = !r;

                if (check.operation == QuestCheck.BoolOperation.And)
                    ok = ok & r;
                else
                    ok = ok | r;
            }

            return ok;
        }
    }


}

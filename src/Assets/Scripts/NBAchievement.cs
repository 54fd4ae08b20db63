/*
 * Keeps the set of completed achievement types, which the save block writes and reads back whole,
 * and forwards each progress report.
 */
using System.Collections.Generic;

// Awards the player has completed; each completion is reported to Google Play.
public class NBAchievement
{
    static HashSet<TRAchievementType> _complete = new HashSet<TRAchievementType>();

    public static bool IsComplete(TRAchievementType t)
    {
        return _complete.Contains(t);
    }

    public static void Complete(TRAchievementType t, int percent)
    {
        // Only 100 or more marks the award complete; a lower percent is still reported as
        // progress, and the report's result is ignored.
        if (percent >= 100)
        {
            _complete.Add(t);
        }
        GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(t.ToString(), percent, (bool ok) => { });
    }

    public static void FromBlock(string block)
    {
        // Replaces the whole set, so an empty block clears every award.
        _complete = new HashSet<TRAchievementType>(NBUtils.enumsFromStr<TRAchievementType>(block));
    }

    public static string ToBlock()
    {
        return NBUtils.enumsStr(_complete);
    }
}

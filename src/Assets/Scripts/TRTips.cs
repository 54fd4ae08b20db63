/*
 * Shows each tip's fixed text once through the dialog queue, remembering shown tips in a set that
 * the save block stores.
 */
using System.Collections.Generic;

// Tips shown once each, as a dialog.
public class TRTips
{
    static HashSet<TRTip> _shown = new HashSet<TRTip>();

    /// <summary>
    /// Must hold every TRTip member, because ShowTip looks the text up with the indexer.
    /// </summary>
    static Dictionary<TRTip, string> _text = new Dictionary<TRTip, string>()
    {
        { TRTip.Bank, "Tip: short on coins? The Bank trades bux for coins." },
        { TRTip.Events, "Tip: deliver the daily event's cars to earn a special crate and bux!" },
        { TRTip.Repairing, "Tip: trains wear out as they run. Repair them at a station with parts or coins." },
        { TRTip.Shop, "Tip: the Shop has bux and crates, and sometimes free bux." },
        { TRTip.TrackLayout, "Tip: a track can be owned by one railroad at a time. Plan your lines!" },
        { TRTip.JobValues, "Tip: brighter jobs pay more, green jobs pay bux." },
        { TRTip.StationYard, "Tip: leave cars in a station's yard and pick them up later with another train." }
    };

    public static void ShowTip(TRTip tip, bool force = false)
    {
        // force shows a tip again even when it has already been seen.
        if (_shown.Contains(tip) && !force) return;
        // The tip is recorded as shown when it is queued, before the player sees it.
        _shown.Add(tip);
        TRDialogQueue.addDialog(new TRDialog(_text[tip], "continue"));
    }

    public static void FromBlock(string block)
    {
        _shown = new HashSet<TRTip>(NBUtils.enumsFromStr<TRTip>(block));
    }

    public static string ToBlock()
    {
        return NBUtils.enumsStr(_shown);
    }
}

/*
 * Builds a scrolling list with one row for each achievement type. Each row shows the type's name
 * split into words, marked done in green when complete, over a grey description taken from a table
 * indexed by the enum's int value. The title counts completed awards against the number of rows.
 * The draw handler is attached before each row is added, because TRList.addItem calls the row's
 * drawItem straight away.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

// Every award, done or not.
public class TRAchievementsList : TRMenu
{
    /// <summary>
    /// Indexed by (int)TRAchievementType, so the entries must follow the enum's declaration order:
    /// 25 entries for its 25 members.
    /// </summary>
    static string[] _about = {
        "13 cities in Europe", "26 cities in Europe", "7 cities in Africa", "15 cities in Africa",
        "15 cities in North America", "32 cities in North America", "18 cities in Asia", "37 cities in Asia",
        "7 cities in South America", "14 cities in South America", "6 cities in Oceania", "12 cities in Oceania",
        "Complete a daily event", "Complete 10 daily events", "Complete 100 daily events", "Own all six licenses",
        "Own engines 1 to 4", "Own engines 5 to 8", "Own engines 9 to 12", "Own engines 13 to 16", "Own engines 17 to 20",
        "Run 4 railroads", "Run 8 railroads", "Run 12 railroads", "Run 16 railroads"
    };

    public TRAchievementsList(Dictionary<string, object> args) : base(args)
    {
        TRList list = new TRList();
        int done = 0;
        foreach (TRAchievementType t in Enum.GetValues(typeof(TRAchievementType)))
        {
            if (NBAchievement.IsComplete(t)) done++;
            TRListItem item = new TRListItem("passenger_list_item", t);
            item.SignalDrawItem += drawItem;
            list.addItem(item);
        }
        // AddBackground adds the black page, title bar and title label as children 0, 1 and 2,
        // which is why the list goes in at index 1 next.
        TRBankMenu.AddBackground(this, "awards: " + done + " of " + list.itemCount());
        // under the title bar, over the black page
        AddChildAtIndex(list, 1);
        // 14 is the height of the title bar drawn by AddBackground; each margin set re-runs the
        // list's layout.
        list.marginTop = 14;
        list.marginBottom = TRGame.instance.gameHud.bottomHeight;
    }

    void drawItem(TRListItem item)
    {
        TRAchievementType t = (TRAchievementType)item.itemObj;
        bool complete = NBAchievement.IsComplete(t);
        // The regex puts a space before each capital inside a word, so OperationNorthAmerica reads
        // "Operation North America".
        FLabel name = new FLabel("silkscreen", Regex.Replace(t.ToString(), "(\\B[A-Z])", " $1") + (complete ? " - done" : string.Empty));
        name.color = complete ? Color.green : Color.white;
        name.anchorX = 0;
        // anchorX 0 left-aligns both labels 10 units in from the row's left edge; y 4 and -4 stack
        // the name above the description.
        name.SetPosition(-item.itemRect.width / 2 + 10, 4);
        item.AddChild(name);
        FLabel about = new FLabel("silkscreen", _about[(int)t]);
        about.color = Color.gray;
        about.anchorX = 0;
        about.SetPosition(name.x, -4);
        item.AddChild(about);
    }
}

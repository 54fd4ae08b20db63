/*
 * Keeps one static list of spare-part counts, with at most one entry per engine ID and part type,
 * because addItem looks the pair up before making an entry. FromBlock rebuilds the list through
 * addItem, and ToBlock writes it out under the same key names.
 */
using System.Collections.Generic;

public class TRYardInfo
{
    public int engineID;
    public int count;
    public TRYardType partType;
}

// Spare engines and fuel cars.
public class TRYard
{
    public static List<TRYardInfo> items = new List<TRYardInfo>();

    // adds count (or takes it away, when negative) of an engine or fuel car
    public static void addItem(int engineID, TRYardType type, int count = 1)
    {
        TRYardInfo yi = getYardInfo(engineID, type);
        if (yi == null)
        {
            // A missing pair with a count of zero or less gets no entry, so no entry ever starts
            // at zero or below.
            if (count <= 0) return;
            yi = new TRYardInfo();
            yi.engineID = engineID;
            yi.partType = type;
            items.Add(yi);
        }
        // Entries stay in the list even when their count drops to zero or below.
        yi.count += count;
    }

    public static TRYardInfo getYardInfo(int engineID, TRYardType type)
    {
        return items.Find(y => y.engineID == engineID && y.partType == type);
    }

    public static void FromBlock(string block)
    {
        // Pairs repeated in the block merge into one entry, because each is added through addItem.
        items.Clear();
        int count = int.Parse(block.GetBlock("ycount"));
        for (int i = 0; i < count; i++)
        {
            string b = block.GetBlock("y" + i);
            addItem(int.Parse(b.GetBlock("e")), (TRYardType)int.Parse(b.GetBlock("t")), int.Parse(b.GetBlock("c")));
        }
    }

    public static string ToBlock()
    {
        string s = "ycount".blockStr(items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            // Each entry becomes block y0, y1 and so on, holding e, t and c, which FromBlock reads
            // back using ycount.
            s += ("y" + i).blockStr("e".blockStr(items[i].engineID) + "t".blockStr((int)items[i].partType) + "c".blockStr(items[i].count));
        }
        return s;
    }
}

/*
 * Keeps lifetime counters as static ints and a daily list, newest first and capped at 30 entries,
 * to which AddToday adds revenue, miles and cars. FromBlock and ToBlock save both, each day as one
 * "date;revenue;miles;cars" string in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class TRDailyStat
{
    public DateTime day;
    public float revenue;
    public float miles;
    public float cars;
}

// Lifetime counters and the last 30 days, today first.
public class TRStats
{
    public static int events;
    public static int miles;
    public static int cars;
    public static int crates;
    public static int bux;
    static List<TRDailyStat> _daily = new List<TRDailyStat>();

    // a copy: the stats graph takes today off the list it is given
    public static List<TRDailyStat> daily { get { return new List<TRDailyStat>(_daily); } }

    public static void AddToday(float revenue, float miles, float cars)
    {
        // A day with no calls gets no entry, so 30 entries can span more than 30 days.
        if (_daily.Count == 0 || _daily[0].day != DateTime.Today)
        {
            TRDailyStat today = new TRDailyStat();
            today.day = DateTime.Today;
            _daily.Insert(0, today);
            // Removing index 30 after the insert drops the oldest day. Example: 30 days plus today
            // make 31, trimmed back to 30.
            if (_daily.Count > 30) _daily.RemoveAt(30);
        }
        _daily[0].revenue += revenue;
        _daily[0].miles += miles;
        _daily[0].cars += cars;
    }

    public static void FromBlock(string block)
    {
        events = int.Parse(block.GetBlock("ev"));
        miles = int.Parse(block.GetBlock("mi"));
        cars = int.Parse(block.GetBlock("ca"));
        crates = int.Parse(block.GetBlock("cr"));
        bux = int.Parse(block.GetBlock("bx"));
        _daily.Clear();
        // The list was cleared above, so loading replaces every daily entry.
        int count = int.Parse(block.GetBlock("dcount"));
        for (int i = 0; i < count; i++)
        {
            string[] d = block.GetBlock("d" + i).Split(';');
            TRDailyStat stat = new TRDailyStat();
            // The invariant culture keeps "." as the decimal point whatever the device's locale,
            // matching ToBlock.
            stat.day = DateTime.ParseExact(d[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            stat.revenue = float.Parse(d[1], CultureInfo.InvariantCulture);
            stat.miles = float.Parse(d[2], CultureInfo.InvariantCulture);
            stat.cars = float.Parse(d[3], CultureInfo.InvariantCulture);
            _daily.Add(stat);
        }
    }

    public static string ToBlock()
    {
        string s = "ev".blockStr(events) + "mi".blockStr(miles) + "ca".blockStr(cars) + "cr".blockStr(crates) + "bx".blockStr(bux) + "dcount".blockStr(_daily.Count);
        for (int i = 0; i < _daily.Count; i++)
        {
            s += ("d" + i).blockStr(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd};{1};{2};{3}", _daily[i].day, _daily[i].revenue, _daily[i].miles, _daily[i].cars));
        }
        return s;
    }
}

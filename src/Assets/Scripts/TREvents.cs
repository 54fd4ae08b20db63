/*
 * Runs a daily delivery event: one event definition and one host city are picked from a seed built
 * from the current date. Deliveries of the event's car type into or out of that city are counted,
 * and crossing the goal pays out a reward. TREventInfo parses one definition block of the events
 * text; TREvents keeps all state in statics, loaded from that text when the type initializes.
 * CurrentEvent must run before the city or progress are read, since it resets the count and
 * rerolls the city when the day's seed changes; the load methods call it first and then overwrite
 * that state with saved values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public class TREventInfo {

    public string story;
    public int jobcar;
    public bool jobsIn = true;
    public string costume = null;

    public TREventInfo(string eDef) {

        // A definition needs at least four lines: story, car id, "in" (anything else means out),
        // and a costume that may be blank; fewer lines make the indexing throw. A non-numeric car
        // id leaves jobcar at 0.
        char[] NEWLINE_TOK = { '\n', '\r' };
        string[] components = eDef.Split(NEWLINE_TOK, StringSplitOptions.None);

        this.story = components[0].ToLower();

        int.TryParse(components[1], out this.jobcar);
        this.jobsIn = components[2].Equals("in");
        if (components[3].Length > 0)
            this.costume = components[3];
    }
}

public class TREvents
{
    public const int InEventGoal = 75;
    public const int OutEventGoal = 50;
    static int _delivered = 0; // Used for calculating progress

    static TREventInfo _curEvent;

    public static int eventCityId = 0;
    public static int completed = 0;

    /// <summary>
    /// Seed of the day the stored city and count belong to; CurrentEvent rerolls when today's seed
    /// differs.
    /// </summary>
    static int eseed = 0;

    public static Color eColor = new Color(0, 198.0f/255.0f, 255.0f/255.0f);

    /// <summary>
    /// Declared before instance, so it is already initialized when the instance initializer runs
    /// the constructor that fills it.
    /// </summary>
    public static List<TREventInfo> events = new List<TREventInfo>();

    public static TREvents instance = new TREvents();

    public TREvents() {
        TextAsset eAsset = (TextAsset)Resources.Load("Text/events");

        // Definitions are separated by lines of ---, and empty pieces are dropped.
        string[] defs = eAsset.text.Split(new string[]{"---\n"}, StringSplitOptions.RemoveEmptyEntries);
        TRGame.Log("eventDefs in json:" + defs.Length);
        for (int a = 0; a < defs.Length; a++) {
            TREventInfo eI = new TREventInfo(defs[a]);
            TREvents.events.Add(eI);
        }
    }

    public static TREventInfo CurrentEvent() {
        DateTime now = DateTime.Now;
        // Year plus day of year changes from day to day, so within one day every call builds the
        // same Random and its first Next picks the same event.
        int seed = now.Year + now.DayOfYear;

        System.Random randomGenerator = new System.Random(seed);

        if (TREvents.eseed != seed) {
            _delivered = 0;
            TREvents.eseed = seed;

            List<TRCity> activeCities = new List<TRCity>();
            for (int a = 0; a < TRCities.cities.Count; a++) {
                if (TRCities.cities[a].unlocked || TRCities.cities[a].shouldShow)
                    activeCities.Add(TRCities.cities[a]);
            }

            // This first draw matches the one in the final return, so both paths agree on the
            // event; the second draw picks the city.
            TREventInfo evInfo = TREvents.events[randomGenerator.Next() % TREvents.events.Count];

            // Redraw event city to clear it
            if (eventCityId > 0) {
                TRCities.cityWithID(eventCityId).Redraw();
            }
            // Only cities that are unlocked or shown on the map qualify; an empty list makes the
            // modulo throw.
            TREvents.eventCityId = activeCities[randomGenerator.Next() % activeCities.Count].cityID;
            TRCities.cityWithID(eventCityId).Redraw();
            return evInfo;
        }
        return TREvents.events[randomGenerator.Next() % TREvents.events.Count];
    }

    // Saved data, sets current event (eventCityId) from seed
    // dict
    public static void FromDict(Dictionary<string, object> dict) {
        // CurrentEvent runs first and may reset state for today; the saved values below then
        // replace it, and if the saved eseed is from another day the next CurrentEvent call
        // rerolls. A failed parse sets the field to 0, and a missing key throws.
        TREvents.CurrentEvent(); // Set current event from seed

        int.TryParse(dict["eseed"].ToString(), out eseed);
        int.TryParse(dict["edel"].ToString(), out _delivered);
        int.TryParse(dict["ecity"].ToString(), out eventCityId);
        int.TryParse(dict["ecom"].ToString(), out completed);
        TRGame.Log("loaded saved eventCityId:" + eventCityId);
    }
    public static string ToDict() {
        return "{" +
            "\"eseed\":" + TREvents.eseed +
            ",\"edel\":" + TREvents._delivered +
            ",\"ecity\":" + TREvents.eventCityId +
            ",\"ecom\":" + TREvents.completed +
            "}";
    }

    // Block
    public static void FromBlock(string block) {
        TREvents.CurrentEvent(); // Set current event from seed

        int.TryParse(block.GetBlock("eseed"), out eseed);
        int.TryParse(block.GetBlock("edel"), out _delivered);
        int.TryParse(block.GetBlock("ecity"), out eventCityId);
        int.TryParse(block.GetBlock("ecom"), out completed);
        TRGame.Log("loaded saved eventCityId:" + eventCityId);
    }
    public static string ToBlock() {

        StringBuilder builder = new StringBuilder();
        builder.Append(NBUtils.blockStr("eseed", TREvents.eseed));
        builder.Append(NBUtils.blockStr("edel", TREvents._delivered));
        builder.Append(NBUtils.blockStr("ecity", TREvents.eventCityId));
        builder.Append(NBUtils.blockStr("ecom", TREvents.completed));

        return builder.ToString();
    }

    // Gets the current event story, and populates the city name into it
    public static string CurrentStory() {
        TREventInfo ev = TREvents.CurrentEvent(); // Set current event from seed

        TRCity curCity = TRCities.cityWithID(TREvents.eventCityId);

        TRGame.Log("story with cityID:" + eventCityId);
        // Every %c in the story becomes the event city's name.
        return ev.story.Replace("%c", curCity.name);
    }

    // Amount the events has delivered (up to when we reward a crate)
    public static int TotalDelivered() {
        return _delivered;
    }


    public static int EventGoal { get { return CurrentEvent().jobsIn ? InEventGoal : OutEventGoal; } }
    // Amount the event has delivered since our last reward (used for calcuating progress)
    public static int DeliveredTowardsNextGoal() {
        // Example: an in-event with 80 delivered has hit 1 goal and is 5 toward the next.
        return _delivered % EventGoal;
    }
    // Amount of goals that have been hit (what is used to reward a crate)
    public static int GoalsHit() {
        return Mathf.FloorToInt(_delivered / EventGoal);
    }
    /// <summary>
    /// Once exactly one goal has been hit, further deliveries are ignored. The reward runs once per
    /// call that raises the goal count, even if numCars crosses more than one goal.
    /// </summary>
    public static void MakeDeliveries(int numCars) {

        int goalsHitBefore = GoalsHit();
        if (goalsHitBefore == 1)
            return; // We hit our goal, can't deliver any more.

        _delivered += numCars;

        int goalsHitAfter = GoalsHit();
        if (goalsHitAfter > goalsHitBefore) {
            // Give the player a reward for breaking the goal
            TRDialog dialog = new TRDialog("\n\n\n\n\n\nCongratulations, You've completed the daily event! You've been rewarded with a special crate and 20 bux!", "continue", false, TRDlgEffect.Confetti);
            
            FSprite crateIcon = new FSprite("event_crate");
            dialog.AddChild(crateIcon);
            crateIcon.y = 50;

            TRPlayer.bux += 20;
            TRDialogQueue.addDialog(dialog);

            TRStats.events++;
            
            // then a crate
            TRCrates.addCrate(-1, 1);

            // This total drives the achievement thresholds of 1, 10 and 100 below.
            TREvents.completed++;

            // Not sure this is the best place for these
            if (!NBAchievement.IsComplete(TRAchievementType.StartingEvent) && TREvents.completed >= 1)
                NBAchievement.Complete(TRAchievementType.StartingEvent, 100);
            if (!NBAchievement.IsComplete(TRAchievementType.CurrentEvent) && TREvents.completed >= 10)
                NBAchievement.Complete(TRAchievementType.CurrentEvent, 100);
            if (!NBAchievement.IsComplete(TRAchievementType.MainEvent) && TREvents.completed >= 100)
                NBAchievement.Complete(TRAchievementType.MainEvent, 100);

            // Redraw to clear the circle
            if (TREvents.eventCityId > 0) {
                TRCities.cityWithID(TREvents.eventCityId).Redraw();
            }
        }
    }

    public static int SecondsRemaining() {
        DateTime now = DateTime.Now;
        // Seconds left until local midnight, the same clock the seed uses; at 18:30:00 this is
        // 86400 - 66600 = 19800.
        return 86400 - (now.Hour *60*60 + now.Minute * 60 + now.Second);
    }

    public static bool IsEventJob(TRJobInfo job) {
        if (TREvents.GoalsHit() > 0)
            return false; // Don't show event jobs if we're already done

        TREventInfo curEvent = TREvents.CurrentEvent();

        // A job counts when it carries the event car and either ends at the event city for an
        // in-event, or starts there for an out-event.
        return job.carID == curEvent.jobcar && ((curEvent.jobsIn && job.endCityID == TREvents.eventCityId) ||
                                                   (!curEvent.jobsIn && job.startCityID == TREvents.eventCityId));
    }
}

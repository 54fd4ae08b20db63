/*
 * Models trains and their trips against the wall clock. A trip is a chain of legs, each with its
 * own track length and the running total at its end. Start and end times come from total distance
 * and train speed, and progress, the current leg and which legs are due for unloading all follow
 * from DateTime.Now. Arrival unloads the matching jobs, pays coins, bux, crates and xp, and
 * records miles. Each class writes and reads itself as a nested block of NBUtils entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// One track hop of a trip.
public class TRTripLeg
{
    public int startCityID;
    public int endCityID;
    public int trackID;
    float _distance, _distanceComplete;
    // length of the track; a leg made with only its track takes the track's length
    public float distance { get { return _distance > 0 ? _distance : TRTracks.trackWithID(trackID).distance; } set { _distance = value; } }
    // trip distance at the end of this leg; such a leg is its trip's first
    public float distanceComplete { get { return _distanceComplete > 0 ? _distanceComplete : distance; } set { _distanceComplete = value; } }
    public bool legOffload;

    public string ToBlock()
    {
        // The getters are written, not the raw fields, so a fallback length is saved explicitly.
        // "R" keeps each float exact when it is read back.
        return "s".blockStr(startCityID) + "e".blockStr(endCityID) + "t".blockStr(trackID)
            + "d".blockStr(distance.ToString("R", CultureInfo.InvariantCulture))
            + "dc".blockStr(distanceComplete.ToString("R", CultureInfo.InvariantCulture)) + "o".blockStr(legOffload ? 1 : 0);
    }

    public static TRTripLeg FromBlock(string b)
    {
        TRTripLeg l = new TRTripLeg();
        // Every key must be present; a missing one gives int.Parse a null and it throws.
        l.startCityID = int.Parse(b.GetBlock("s"));
        l.endCityID = int.Parse(b.GetBlock("e"));
        l.trackID = int.Parse(b.GetBlock("t"));
        l.distance = float.Parse(b.GetBlock("d"), CultureInfo.InvariantCulture);
        l.distanceComplete = float.Parse(b.GetBlock("dc"), CultureInfo.InvariantCulture);
        l.legOffload = b.GetBlock("o") == "1";
        return l;
    }
}

// A train's journey over one or more tracks, on the clock.
public class TRTrip
{
    public int trainID;
    public int startCityID;
    public int endCityID;
    public bool complete;
    public bool offloadComplete;
    public DateTime startTime;
    public DateTime endTime;
    public List<TRTripLeg> legs = new List<TRTripLeg>();
    /// <summary>
    /// The running total of all legs, equal to the last leg's distanceComplete.
    /// </summary>
    public float distance;

    // a map pixel is a mile; trains run ten times faster than their MPH
    public const float secondsPerMileAtFullSpeed = 0.72f;

    public bool addLeg(int cityID)
    {
        // The new leg starts where the trip now ends. With no track between the two cities, the
        // trip is left unchanged.
        TRTrack track = TRTracks.trackBetweenCities(endCityID, cityID);
        if (track == null)
        {
            return false;
        }
        TRTripLeg leg = new TRTripLeg();
        leg.startCityID = endCityID;
        leg.endCityID = cityID;
        leg.trackID = track.trackID;
        leg.distance = track.distance;
        distance += track.distance;
        // From A, adding B over 100 and then C over 50 gives legs ending at 100 and 150, and a
        // trip distance of 150.
        leg.distanceComplete = distance;
        legs.Add(leg);
        endCityID = cityID;
        return true;
    }

    public void remLastLeg()
    {
        if (legs.Count == 0) return;
        legs.RemoveAt(legs.Count - 1);
        TRTripLeg last = legs.GetLastObject();
        // The trip's distance and end fall back to the previous leg, or to 0 and the start city
        // once no legs remain.
        distance = (last == null) ? 0 : last.distanceComplete;
        endCityID = (last == null) ? startCityID : last.endCityID;
    }

    public void updateEndTime()
    {
        TRTrainInfo ti = TRPlayer.TrainInfoWithId(trainID);
        // a trip the train has set out on keeps its times, though its speed may change on the way (wear, engine swap)
        if (ti != null && ti.trip == this) return;
        float speed = (ti == null) ? 0 : ti.trainSpeed;
        // 150 miles at speed 1 takes 150 × 0.72 = 108 s, and at speed 0.5 (broken) it takes 216 s.
        // A missing train or a speed of 0 or less ends the trip at its start.
        endTime = (speed <= 0) ? startTime : startTime.AddSeconds(distance * secondsPerMileAtFullSpeed / speed);
    }

    public void checkComplete()
    {
        // Completion is one-way: this never clears the flag.
        if (!complete && DateTime.Now >= endTime)
        {
            complete = true;
        }
    }

    public float secondsLeft()
    {
        return (float)Math.Max(0, (endTime - DateTime.Now).TotalSeconds);
    }

    public float percentTraveled()
    {
        double total = (endTime - startTime).TotalSeconds;
        // A trip with no duration counts as fully travelled, which also avoids dividing by zero.
        if (total <= 0) return 1f;
        return Mathf.Clamp01((float)((DateTime.Now - startTime).TotalSeconds / total));
    }

    public float distanceTraveled()
    {
        return percentTraveled() * distance;
    }

    // the leg the train is on (the last one once it has arrived)
    public TRTripLeg currentLeg()
    {
        float traveled = distanceTraveled();
        foreach (TRTripLeg leg in legs)
        {
            // The leg is the first one whose end lies beyond the distance travelled. With legs
            // ending at 100 and 150, 120 miles lands on the second.
            if (traveled < leg.distanceComplete) return leg;
        }
        return legs.GetLastObject();
    }

    public float distanceOnLeg()
    {
        TRTripLeg leg = currentLeg();
        if (leg == null) return 0;
        // The leg's own start is distanceComplete − distance. For 120 miles on the 100–150 leg
        // that gives 120 − 100 = 20, kept between 0 and the leg's length.
        return Mathf.Max(0, Mathf.Min(leg.distance, distanceTraveled() - (leg.distanceComplete - leg.distance)));
    }

    // legs whose end has been passed and whose cars have not been unloaded
    public List<TRTripLeg> legsNeedOffload()
    {
        List<TRTripLeg> list = new List<TRTripLeg>();
        if (offloadComplete) return list;
        // The 0.01 lets a leg whose end equals the distance travelled still count, despite float
        // rounding. On arrival, percentTraveled is 1, so every leg not yet unloaded is listed.
        float traveled = distanceTraveled() + 0.01f;
        foreach (TRTripLeg leg in legs)
        {
            if (!leg.legOffload && leg.distanceComplete <= traveled) list.Add(leg);
        }
        return list;
    }

    public bool trackOnTrip(int trackID)
    {
        return legs.Exists(l => l.trackID == trackID);
    }

    // length of the track from the end of the trip to cityID (0 when none joins them)
    public float distanceToCity(int cityID)
    {
        TRTrack track = TRTracks.trackBetweenCities(endCityID, cityID);
        return track == null ? 0 : track.distance;
    }

    // arrive now
    public void boostTrip()
    {
        DateTime now = DateTime.Now;
        // The trip's length is kept and shifted back by the time left. Starting at 0, ending at
        // 600 and boosted at 240 gives a start of −360 and an end of 240, so progress reads 1.
        startTime = startTime - (endTime - now);
        endTime = now;
        complete = true;
    }

    // times are kept to the millisecond, so they read back as they were written
    public static string Stamp(DateTime d)
    {
        return Math.Round(NBUtils.ToUnixTimestamp(d) * 1000).ToString("0", CultureInfo.InvariantCulture);
    }

    public static DateTime FromStamp(string s)
    {
        return NBUtils.ConvertFromUnixTimestamp(double.Parse(s, CultureInfo.InvariantCulture) / 1000);
    }

    public string ToBlock()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("s".blockStr(startCityID) + "e".blockStr(endCityID));
        sb.Append("st".blockStr(Stamp(startTime)) + "et".blockStr(Stamp(endTime)));
        sb.Append("c".blockStr(complete ? 1 : 0) + "o".blockStr(offloadComplete ? 1 : 0));
        // Legs are stored as l0 to l(n−1) under lcount. The total distance and the train ID are
        // not written.
        sb.Append("lcount".blockStr(legs.Count));
        for (int i = 0; i < legs.Count; i++)
        {
            sb.Append(("l" + i).blockStr(legs[i].ToBlock()));
        }
        return sb.ToString();
    }

    public static TRTrip FromBlock(string b, int trainID)
    {
        TRTrip t = new TRTrip();
        t.trainID = trainID;
        t.startCityID = int.Parse(b.GetBlock("s"));
        t.endCityID = int.Parse(b.GetBlock("e"));
        t.startTime = FromStamp(b.GetBlock("st"));
        t.endTime = FromStamp(b.GetBlock("et"));
        t.complete = b.GetBlock("c") == "1";
        t.offloadComplete = b.GetBlock("o") == "1";
        int count = int.Parse(b.GetBlock("lcount"));
        for (int i = 0; i < count; i++)
        {
            TRTripLeg leg = TRTripLeg.FromBlock(b.GetBlock("l" + i));
            t.legs.Add(leg);
            // This rebuilds the total distance. Each pass overwrites it, so it ends as the last
            // leg's cumulative distance.
            t.distance = leg.distanceComplete;
        }
        return t;
    }
}

// One railroad: its engine and loadout, the jobs on board, fuel, wear, colour and trip.
public class TRTrainInfo
{
    /// <summary>
    /// A train keeps only an index into this palette.
    /// </summary>
    static Color[] _palette = {
        new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.8f, 1f), new Color(1f, 0.4f, 0.4f), new Color(0.5f, 1f, 0.4f),
        new Color(1f, 0.55f, 0.1f), new Color(0.8f, 0.5f, 1f), new Color(1f, 0.6f, 0.85f), new Color(0.9f, 0.9f, 0.9f)
    };
    static string[] _breakdowns = { "brakes are worn out!", "boiler has sprung a leak!", "wheels need realigning!", "coupling has cracked!" };

    // miles a train runs between repairs before it breaks down
    public const int milesBetweenRepairs = 3000;

    public int trainID;
    public string name;
    public int numTrips;
    public int fuel;
    public int lastRepair;
    public DateTime lastArrive;
    public DateTime sortTime;
    public TRTrip trip = new TRTrip();
    public TREngineInfo engineInfo;
    public List<TRJobInfo> jobs = new List<TRJobInfo>();
    int _color;

    public TRTrainInfo(Dictionary<string, object> book)
    {
        trainID = Convert.ToInt32(book["id"]);
        // A train made from this dictionary starts with loadout "E", the engine's name, a
        // lastRepair of 0, no jobs, and a trip that holds only its train ID.
        engineInfo = new TREngineInfo(Convert.ToInt32(book["engineId"]), "E");
        numTrips = Convert.ToInt32(book["numTrips"]);
        fuel = Convert.ToInt32(book["fuel"]);
        // Here "last" is in Unix seconds, whereas the saved "la" below is in milliseconds.
        lastArrive = NBUtils.ConvertFromUnixTimestamp(Convert.ToDouble(book["last"]));
        name = engineInfo.name;
        // The first colour follows the ID, for example ID 10 takes 10 % 8 = 2.
        _color = trainID % _palette.Length;
        trip.trainID = trainID;
    }

    public TRTrainInfo(string b)
    {
        trainID = int.Parse(b.GetBlock("id"));
        // This mirrors ToBlock key for key, and each key is required.
        engineInfo = new TREngineInfo(int.Parse(b.GetBlock("e")), b.GetBlock("lo"));
        name = b.GetBlock("n");
        numTrips = int.Parse(b.GetBlock("nt"));
        fuel = int.Parse(b.GetBlock("f"));
        lastArrive = TRTrip.FromStamp(b.GetBlock("la"));
        lastRepair = int.Parse(b.GetBlock("lr"));
        _color = int.Parse(b.GetBlock("col"));
        trip = TRTrip.FromBlock(b.GetBlock("trip"), trainID);
        int count = int.Parse(b.GetBlock("jcount"));
        for (int i = 0; i < count; i++)
        {
            jobs.Add(new TRJobInfo(b.GetBlock("j" + i)));
        }
    }

    public string ToBlock()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // The engine's loadout characters are joined into one string.
        sb.Append("id".blockStr(trainID) + "e".blockStr(engineInfo.engineID) + "lo".blockStr(new string(engineInfo.loadout.ToArray())));
        sb.Append("n".blockStr(name) + "nt".blockStr(numTrips) + "f".blockStr(fuel) + "lr".blockStr(lastRepair) + "col".blockStr(_color));
        sb.Append("la".blockStr(TRTrip.Stamp(lastArrive)));
        sb.Append("trip".blockStr(trip.ToBlock()));
        sb.Append("jcount".blockStr(jobs.Count));
        for (int i = 0; i < jobs.Count; i++)
        {
            sb.Append(("j" + i).blockStr(jobs[i].ToBlock()));
        }
        return sb.ToString();
    }

    // fuel refills one unit every ten seconds since the train last arrived
    public int currentFuel
    {
        get
        {
            double refill = Math.Max(0, (DateTime.Now - lastArrive).TotalSeconds / 10);
            // One unit is added for each 10 s since arrival, capped at capacity. Fuel 20 after 95
            // s gives 20 + 9.5, truncated to 29. An arrival time in the future adds nothing.
            return (int)Math.Min(engineInfo.fuelCapacity, fuel + Math.Min(refill, int.MaxValue / 2));
        }
    }

    // bux to fill up now: one a minute of refuelling
    public int fuelCost()
    {
        // Each missing unit is 10 s of refill. 30 missing is 300 s, or 5 bux, and 31 missing is
        // 310 / 60 = 5.17, which rounds up to 6.
        return Mathf.CeilToInt((engineInfo.fuelCapacity - currentFuel) * 10 / 60f);
    }

    /// <summary>
    /// A broken train runs at half speed. That doubles the time updateEndTime gives a trip the
    /// train has not yet set out on.
    /// </summary>
    public float trainSpeed { get { return engineInfo.speed * (isBroken() ? 0.5f : 1f); } }

    public string trainSpeedMPH()
    {
        // Speed 0.2 shows as 100 MPH.
        return (int)(trainSpeed * 500) + " MPH";
    }

    /// <summary>
    /// breakTrain sets lastRepair to the limit, so isBroken turns true at once.
    /// </summary>
    public bool isBroken() { return lastRepair >= milesBetweenRepairs; }
    public void breakTrain() { lastRepair = milesBetweenRepairs; }
    /// <summary>
    /// The cause shown changes with each trip the train makes.
    /// </summary>
    public string breakdownStr() { return _breakdowns[(trainID + numTrips) % _breakdowns.Length]; }
    public int repairCost() { return TREngineInfo.engineCost(engineInfo.engineID) * 50; }
    public int repairCostParts() { return 1; }

    public void repairTrain()
    {
        lastRepair = 0;
        foreach (TRTrack track in TRTracks.tracks)
        {
            // Tracks owned by this train have their car count since repair reset as well.
            if (track.ownerID == trainID) track.numCarsLastRepair = 0;
        }
    }

    public Color trainColor { get { return _palette[_color]; } }

    public void cycleTrainColor(int dir)
    {
        // Adding the palette length keeps the index non-negative going backwards: (0 − 1 + 8) % 8
        // = 7.
        _color = (_color + dir + _palette.Length) % _palette.Length;
    }

    public int carCount()
    {
        int count = 0;
        foreach (TRJobInfo job in jobs)
        {
            count += job.numCars;
        }
        return count;
    }

    public int maxCars() { return engineInfo.maxCars; }
    public bool full() { return carCount() >= maxCars(); }

    // the city the train is in, or last left
    public int trainInCity()
    {
        // A trip past its end time counts as arrived here. While a train is on its way, this gives
        // the start city of the leg it is on.
        trip.checkComplete();
        TRTripLeg leg = trip.currentLeg();
        return (trip.complete || leg == null) ? trip.endCityID : leg.startCityID;
    }

    // Unloads and pays the cars for this city and marks the leg that ends here as unloaded.
    public void trainArrive(int cityID)
    {
        foreach (TRTripLeg leg in trip.legsNeedOffload())
        {
            // Only the first passed and still loaded leg ending at this city is marked (break), so
            // a trip through the city twice unloads one leg per call.
            if (leg.endCityID == cityID)
            {
                leg.legOffload = true;
                // This counts before the jobs below are removed, so cars unloading here still add
                // to the track's count.
                TRTracks.trackWithID(leg.trackID).numCarsLastRepair += carCount();
                TRStats.miles += (int)leg.distance;
                TRStats.AddToday(0, leg.distance, 0);
                break;
            }
        }
        // This loops over a copy, because jobs is changed inside the loop.
        foreach (TRJobInfo job in jobs.ToArray())
        {
            if (job.endCityID != cityID) continue;
            jobs.Remove(job);
            int reward = TRUtils.jobReward(job);
            if (job.jobType == TRJobType.Crate || job.jobType == TRJobType.SpecialCrate)
            {
                // Crate jobs deliver crates, not money, and VIP jobs pay bux. Every other job pays
                // coins.
                TRCrates.addCrate(job.jobType == TRJobType.Crate ? 1 : -1, job.numCars);
                TRStats.crates += job.numCars;
            }
            else if (job.jobType == TRJobType.VIP)
            {
                TRPlayer.bux += reward;
                TRStats.bux += reward;
            }
            else
            {
                TRPlayer.coins += reward;
                TRStats.AddToday(reward, 0, 0);
            }
            if (TREvents.IsEventJob(job))
            {
                TREvents.MakeDeliveries(job.numCars);
            }
            TRStats.cars += job.numCars;
            TRStats.AddToday(0, 0, job.numCars);
            // Three cars on a fare of 120 earn 3 × (5 + 12) = 51 xp.
            TRPlayer.xp += job.numCars * (5 + TRUtils.tripFare(job.startCityID, job.endCityID) / 10);
        }
        // This is reassigned on every call, so it stays false until the trip is complete and every
        // leg is unloaded.
        trip.offloadComplete = trip.complete && trip.legs.TrueForAll(l => l.legOffload);
    }
}

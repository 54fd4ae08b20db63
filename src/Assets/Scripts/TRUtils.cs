using System;
using System.Collections.Generic;
using UnityEngine;

// Game maths: map coordinates, distances, fares, rewards and the jobs a station offers.
public static class TRUtils
{
    // half the size of Images/mapbig: data files give map pixels from its top left
    public static float mapCoordDiff()
    {
        return 800f;
    }

    // the jobs on offer change every half hour
    public static double contractSeed()
    {
        double now = NBUtils.ToUnixTimestamp(DateTime.Now);
        // Rounds down to the start of the current half hour, e.g. 3700 s becomes 3600 s, so every
        // call within the same 1800 s gives one seed.
        return now - now % 1800;
    }

    public static int cityDistance(int a, int b)
    {
        Vector2 pa = TRCities.cityWithID(a).cityDot.position;
        Vector2 pb = TRCities.cityWithID(b).cityDot.position;
        // Straight-line distance in map units, truncated to an int: offsets of 3 and 4 give 5.
        return (int)Math.Sqrt((pa.x - pb.x) * (pa.x - pb.x) + (pa.y - pb.y) * (pa.y - pb.y));
    }

    // coins a car pays from a to b
    public static int tripFare(int a, int b)
    {
        // A flat 20 plus the distance: cities 130 apart pay 150 per car.
        return 20 + cityDistance(a, b);
    }

    // coins for the whole job, bux for a VIP job, nothing for a crate
    public static int jobReward(TRJobInfo job)
    {
        if (job.jobType == TRJobType.Crate || job.jobType == TRJobType.SpecialCrate)
            return 0;
        if (job.jobType == TRJobType.VIP)
            return Mathf.CeilToInt(job.valueModifier) * job.numCars;
        // The fare is truncated after the modifier but before the car count: 150 × 1.5 = 225, then
        // × 2 cars = 450.
        return (int)(tripFare(job.startCityID, job.endCityID) * job.valueModifier) * job.numCars;
    }

    // The same jobs for as long as the train stays and the contracts last.
    public static List<TRJobInfo> trainJobs(TRTrainInfo ti)
    {
        int cityID = ti.trainInCity();
        TRCity city = TRCities.cityWithID(cityID);
        // The slot divided by 60 steps by 30 each half hour. A new trip, a different train or a
        // change in the city's contract addition also gives a new list.
        System.Random rand = new System.Random((int)(contractSeed() / 60) + cityID * 7919 + ti.trainID * 31 + ti.numTrips + city.contractAddition());
        List<TRJobInfo> jobs = new List<TRJobInfo>();

        // Between 6 and 10 jobs.
        int count = 6 + rand.Next(5);
        for (int i = 0; i < count; i++)
        {
            TRJobType type = TRJobType.Standard;
            // Out of 40: 3 VIP, 1 crate, 1 special crate, 35 standard.
            int r = rand.Next(40);
            if (r < 3)
                type = TRJobType.VIP;
            else if (r == 3)
                type = TRJobType.Crate;
            else if (r == 4)
                type = TRJobType.SpecialCrate;
            int numCars = (type == TRJobType.Standard) ? 1 + rand.Next(3) : 1;
            // Jobs come from the order of the draws on rand; adding or reordering a draw changes
            // every list for the same seed.
            jobs.Add(new TRJobInfo(TRJobInfo.RandomCar(rand), cityID, randomDestination(city, rand), numCars, type, rand.Next()));
        }

        // the daily event's cars
        TREventInfo ev = TREvents.CurrentEvent();
        TRCity eventCity = TRCities.cityWithID(TREvents.eventCityId);
        // Event cars are offered only while no goal is hit and the event city is unlocked. With
        // jobsIn they appear everywhere but the event city and head there; otherwise they appear
        // only in the event city.
        if (TREvents.GoalsHit() == 0 && eventCity != null && eventCity.unlocked && (ev.jobsIn != (cityID == TREvents.eventCityId)))
        {
            for (int i = 0; i < 2; i++)
            {
                int dest = ev.jobsIn ? TREvents.eventCityId : randomDestination(city, rand);
                jobs.Add(new TRJobInfo(ev.jobcar, cityID, dest, 1 + rand.Next(3), TRJobType.Standard, rand.Next()));
            }
        }
        return jobs;
    }

    // a city the player sees on the map: the station drops the jobs to those not yet unlocked
    static int randomDestination(TRCity from, System.Random rand)
    {
        List<TRCity> cities = TRCities.visibleCities;
        int total = 0;
        foreach (TRCity c in cities)
        {
            total += from.weightToCity(c);
        }
        // If every weight is zero, nothing drops below zero and the starting city is returned.
        int pick = rand.Next(Math.Max(total, 1));
        foreach (TRCity c in cities)
        {
            // Weighted pick: weights 2 and 3 give total 5, and a pick of 3 lands on the second
            // city.
            pick -= from.weightToCity(c);
            if (pick < 0)
                return c.cityID;
        }
        return from.cityID;
    }
}

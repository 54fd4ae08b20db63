/*
 * Drives the running game through the Game helpers (taps, drags, typed text, frames, dialog
 * answers) and checks player fields, dialog text and the screen, which Game.Screen() lists as text
 * lines such as "  sprite name x,y wxh". Each test returns at once when Game.Fresh(this) is true;
 * otherwise it boots past the tutorial, so the first train stands at Regina, before any tap. Four
 * private helpers share that line format: Depart plans the usual trip and leaves, Has matches a
 * line prefix, Say checks a dialog and answers it, and Position reads a sprite's centre back out
 * of a line.
 */
using System;
using UnityEngine;
using Xunit;

public class TrainTests
{
    // Job 6: a train on its way shows time, speed, scenery and progress, pays the flying coin,
    // shows car info when tapped, drags, and boosts for bux (refused when short).
    [Fact]
    public void RideATrain()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train();
        t.jobs.Add(new TRJobInfo(5, 54, 52, 2, TRJobType.Standard, 1));
        TRScenery scenery = TRSceneries.instance().sceneryWithID(1);
        scenery.flybyCount = 0;
        Depart();
        // The time is checked in two pieces, "4m 4" and "s @ 100 MPH", so the last seconds digit
        // can differ from run to run.
        Assert.True(Game.Shows("4m 4") && Game.Shows("s @ 100 MPH"));
        Assert.True(Has("sprite 01_tracks") && Has("sprite progbar_slice"));
        // the strip scrolls at the scenery's speed, whatever the number of flybys
        FRepeatSprite strip = (FRepeatSprite)Futile.DrawOrder().Find(n => n is FRepeatSprite && ((FRepeatSprite)n).element.name.EndsWith("_strip"));
        float scroll = strip.scrollX;
        Game.Frames();
        Assert.Equal(scenery.midgroundScroll * t.trainSpeed * 2, Math.Abs(strip.scrollX - scroll), 3);

        int coins = TRPlayer.coins;
        Game.Frames(70);
        // The coin is looked up by its sprite line at height 17 after 70 frames; the tap goes 3
        // units left of the centre that line gives.
        Vector2 coin = Position("coin", 17);
        Game.Tap(coin.x - 3, coin.y);
        Assert.Equal(coins + 1, TRPlayer.coins);
        Game.Tap(0, -20);
        Assert.True(Game.Shows("Sleeper Car"));
        float x = Position("engine_001", -24).x;
        Game.Drag(0, -20, -60, -20);
        Assert.True(Position("engine_001", -24).x < x - 20);

        // With 3 bux and a boost costing 4, the offer is refused and the trip stays incomplete.
        // With 10 bux the same boost leaves 10 - 4 = 6 and completes the trip.
        TRPlayer.bux = 3;
        Game.Tap("train_boost");
        Say("Boost this train to its destination at a cost of 4 bux?", "YES");
        Say("You do not have enough bux to boost this trip?", "OK");
        Assert.False(t.trip.complete);
        TRPlayer.bux = 10;
        Game.Tap("train_boost");
        Game.Answer("YES");
        Assert.Equal(6, TRPlayer.bux);
        Assert.True(t.trip.complete && Game.Shows("Jobs ("));
    }

    // Job 7: at the trip's end the cars for the city pay coins, bux (VIP), crates; xp, level label, stats and
    // event count rise; `arrival` plays (after a refused boost too); the station opens.
    [Fact]
    public void ArrivalPaysTheCarsForTheCity()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train();
        TREventInfo ev = TREvents.CurrentEvent();
        // The event counts the job car with ID 1. Its city follows jobsIn: 52 (the destination)
        // when set, else 54 (the origin), so the crate job below is counted either way.
        ev.jobcar = 1;
        TREvents.eventCityId = ev.jobsIn ? 52 : 54;
        // Three jobs (2 Standard cars, 1 VIP, 1 Crate) go to city 52 and one goes to 53. Only the
        // 53 job should stay aboard, as Assert.Single checks at the end.
        t.jobs.Add(new TRJobInfo(5, 54, 52, 2, TRJobType.Standard, 11));
        t.jobs.Add(new TRJobInfo(5, 54, 52, 1, TRJobType.VIP, 12));
        t.jobs.Add(new TRJobInfo(1, 54, 52, 1, TRJobType.Crate, 13));
        t.jobs.Add(new TRJobInfo(5, 54, 53, 1, TRJobType.Standard, 14));
        TRPlayer.xp = 990;
        Depart();
        // With 0 bux the boost is refused: YES asks, OK closes the shortfall message, and the trip
        // keeps running, so arrival still plays after a refused boost.
        TRPlayer.bux = 0;
        Game.Tap("train_boost");
        Game.Answer("YES");
        Game.Answer("OK");
        int coins = TRPlayer.coins, crates = TRCrates.totalCrateCount();
        Assert.True(Has("label \"1\" -131.5,78.5"));
        AudioSource.Describe();
        Game.EndTrip(t);
        Game.Frames(3);
        Assert.Contains("sound arrival", AudioSource.Describe());
        Assert.True(Game.Shows("Winnipeg") && Game.Shows("Jobs ("));
        // The VIP car raises bux from 0 to 2. Each of the 4 delivered cars adds 12 xp, so 990 + 48
        // = 1038 crosses into the next level and the level label turns from "1" to "2".
        Assert.Equal(coins + 228, TRPlayer.coins);
        Assert.Equal(2, TRPlayer.bux);
        Assert.Equal(crates + 1, TRCrates.totalCrateCount());
        Assert.Equal(990 + 4 * 12, TRPlayer.xp);
        Assert.True(Has("label \"2\" -131.5,78.5"));
        // Cars counts the 2 + 1 + 1 cars unloaded at city 52; TotalDelivered counts the single
        // crate car matching the event.
        Assert.Equal(new[] { 80, 4, 1 }, new[] { TRStats.miles, TRStats.cars, TREvents.TotalDelivered() });
        Assert.Single(t.jobs);
        Assert.True(t.trip.legs[0].legOffload && t.trip.offloadComplete);
    }

    // Job 8: the station shows its city and jobs, refuels, sells the crate it offers, repairs a broken train.
    [Fact]
    public void StationSellsACrateAndRepairs()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train();
        TRPlayer.xp = 3000;
        TRTips.FromBlock("0,1,2,3,4,5,6");
        t.numTrips = 5;
        // Fuel 0 and an arrival 100 seconds ago put the train at the station while refueling,
        // which the looping refueling sound and the narrow fuel bar show.
        t.fuel = 0;
        t.lastArrive = DateTime.Now.AddSeconds(-100);
        TRGame.viewTrain(t);
        Game.Settle();
        Assert.True(Game.Shows("Regina") && Game.Shows("Jobs ("));
        Assert.Contains("audio refueling (loop)", AudioSource.Describe());
        Assert.True(Has("sprite fuelbar -47.6,63 6.8x4"));

        // 500 coins against a 1,200 crate gives the "700 more" message, and "Get Coins" opens the
        // bank. With 5,000 the purchase leaves 3,800, and the offered crate sprite disappears.
        TRPlayer.coins = 500;
        Game.Tap("crate_small");
        Say("Purchase a crate for 1,200 coins?", "yes");
        Say("You need 700 more coins to purchase this crate.", "Get Coins");
        Assert.True(Game.Shows("100 bux for 13,000 coins"));
        Game.Tap("menu_close");
        TRPlayer.coins = 5000;
        Game.Tap("crate_small");
        Game.Answer("yes");
        Assert.Equal(3800, TRPlayer.coins);
        Assert.Equal(2, TRCrates.totalCrateCount());
        Assert.False(Has("sprite crate_small"));

        t.breakTrain();
        TRPlayer.coins = 1000;
        // Four repair attempts: no parts; 1,000 coins against 1,900; 5,000 coins, which repairs
        // and leaves 3,100; then a fresh break paid with the one added part. The answer labels
        // carry the current part count.
        string[] answers = { "Parts (have 0)", "Coins", "Coins", "Parts (have 1)" };
        string[] replies = { "You do not have any parts to repair the train.", "You do not have enough coins to repair the train.", null, null };
        for (int i = 0; i < 4; i++)
        {
            if (i == 2) TRPlayer.coins = 5000;
            if (i == 3) t.breakTrain();
            if (i == 3) TRParts.addParts(1, 1);
            Game.Tap("station_focus_jobs_button");
            Assert.Contains("Repair using 1 parts or 1,900 Coins.", Game.DialogText());
            Game.Answer(answers[i]);
            // A null reply means the repair closed with no dialog. The first two replies need
            // their own ok/OK, which differ only in case.
            Assert.Equal(replies[i], Game.DialogText());
            if (i < 2) Game.Answer(i == 0 ? "ok" : "OK");
            // Every attempt, accepted or refused, must leave no menu open.
            Assert.Empty(TRMenuContainer.menus);
        }
        Assert.False(t.isBroken());
        Assert.Equal(3100, TRPlayer.coins);
        Assert.Equal(0, TRParts.partsForEngineID(1).count);
    }

    // Job 9: jobs go on and off the train (not past full) and the yard (upgrade when full); the mini map
    // plans (refuel, claim a track, Undo); Depart asks for a destination, then sends the train.
    [Fact]
    public void LoadJobsAndDepart()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train();
        // The train starts with 8 cars from two 4-car jobs; Regina's stockyard holds a 1-car job.
        t.jobs.Add(new TRJobInfo(5, 53, 41, 4, TRJobType.Standard, 21));
        t.jobs.Add(new TRJobInfo(8, 53, 41, 4, TRJobType.Standard, 22));
        TRCities.cityWithID(54).layovers.Add(new TRJobInfo(12, 53, 41, 1, TRJobType.Standard, 23));
        TRTracks.trackWithID(83).ownerID = 1;
        t.fuel = 50;
        t.lastArrive = DateTime.Now;
        TRGame.viewTrain(t);
        Game.Tap("station_focus_jobs_button");
        Game.Tap("depart_button");
        Say("Please select a destination to travel to on the map.", "Continue");

        // The train is full, so the Circus Car from the yard is refused and the count stays at 8.
        Game.Tap("1x Circus Car");
        Assert.Equal(8, t.carCount());
        Game.Tap("4x Sleeper Car");
        Assert.True(Game.Shows("Regina YARD: 5/5 cars\\nPrairie Steamer: 4/8 cars"));
        // Yard 5/5 cannot take 4 more. The 10-bux upgrade makes it 5/10. Then Livestock goes off
        // (yard 9/10, train 0/8), Sleeper comes back (5/10, 4/8) and Circus boards (4/10, 5/8),
        // leaving two jobs aboard.
        Game.Tap("4x Livestock Car");
        Say("The stockyard in Regina doesn't have enough space for this many cars!", "Upgrade");
        Say("Upgrade the number of cars you can leave in this station's stockyard by 5 for 10 bux?", "Upgrade");
        Assert.Equal(0, TRPlayer.bux);
        Game.Tap("4x Livestock Car");
        Game.Tap("4x Sleeper Car");
        Game.Tap("1x Circus Car");
        Assert.True(Game.Shows("Regina YARD: 4/10 cars\\nPrairie Steamer: 5/8 cars"));
        Assert.Equal(2, t.jobs.Count);

        Game.Tap(-20, -22);
        // The first refuel is refused at 0 bux, needing 17. With 20 bux it succeeds and leaves 3.
        Say("This train needs 5m 0s more refueling time to make this trip.  Refuel now for 17 bux?", "Refuel");
        Say("You need 17 more bux to buy fuel.", "OK");
        TRPlayer.bux = 20;
        Game.Tap(-20, -22);
        Game.Answer("Refuel");
        Assert.Contains("Your train has been fully refueled!", Game.DialogText());
        Game.Answer("continue");
        Assert.Equal(3, TRPlayer.bux);
        Game.Tap(-20, -22);
        Assert.Contains("already owned by Prairie Steamer", Game.DialogText());
        Game.Answer("claim track");
        Assert.Equal(3600, TRPlayer.coins);
        Assert.Equal(2, TRTracks.trackWithID(83).ownerID);
        Assert.True(Game.Shows(" @ 100 MPH"));
        // Undo removes the planned leg, so the trip speed label goes; the map point is tapped
        // again before departing.
        Game.Tap("undo_button");
        Assert.False(Game.Shows(" @ 100 MPH"));
        Game.Tap(-20, -22);
        Game.Tap("depart_button");
        Assert.True(Has("sprite train_boost"));
        Assert.Equal(52, t.trip.endCityID);
        Assert.False(t.trip.complete);
        Assert.Equal(70, t.currentFuel);
    }

    // Job 9 at tutorial step 39 (city 54): the track there is held by a train on it, so it cannot be claimed.
    [Fact]
    public void TrackOfATrainOnItCannotBeClaimed()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train(1);
        // Train 0 is sent to city 52 first and stays on the track, while train t arrives there.
        Game.Send(Game.Train(0), 52);
        Game.Send(t, 52);
        Game.EndTrip(t);
        Game.Frames(3);
        t.fuel = 150;
        // Marking steps 1 to 38 done leaves the tutorial at step 39. Its highlight rect's centre
        // is then tapped as the city to claim a track to.
        TRTutorial.Reset();
        TRTutorial.FromBlock("1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18,19,20,21,22,23,24,25,26,27,28,29,30,31,32,33,34,35,36,37,38");
        TRGame.viewTrain(t);
        Game.Settle();
        Game.Tap("station_focus_jobs_button");
        Rect city = TRTutorial._currentTutorial.rect;
        Game.Tap(city.x + city.width / 2, city.y + city.height / 2);
        Assert.Equal("You cannot purchase a track while another train is on it!", Game.DialogText());
    }

    // Job 10: the arrows cycle the trains, the level button tells the xp, the list shows arrived trains first.
    [Fact]
    public void SwitchTrains()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        Depart();
        Assert.True(Has("label \"1\" 130.5,78.5"));
        Game.Tap("train_focus_top_button_right");
        Assert.True(Game.Shows("Minneapolis"));
        Game.Tap("train_focus_top_button_left");
        Assert.True(Game.Shows("@ 100 MPH"));
        Game.Tap("train_focus_top_button_left");
        Assert.True(Game.Shows("Minneapolis"));
        TRPlayer.xp = 1100;
        Game.Tap("level_button");
        // 1,900 xp to level 3 is 3,000 - 1,100.
        Say("Level 2  1,100 / 3,000 xp  1,900 xp to level 3", "Continue");

        Game.Tap("trainlist_button2");
        Assert.True(Game.Shows("2 railroads"));
        var screen = Game.Screen();
        int arrived = screen.FindIndex(l => l.Contains("Minneapolis: 150/150 f"));
        int running = screen.FindIndex(l => l.Contains("Winnipeg: 4m 4"));
        // The arrived train's line must come before the running one's, anywhere from index 0 to
        // running - 1.
        Assert.InRange(arrived, 0, running - 1);
        // The first quoted text on the running train's line is tapped; opening that train must
        // leave the menu container empty.
        Game.Tap(screen[running].Split('"')[1]);
        Assert.True(Game.Shows("@ 100 MPH"));
        Assert.Equal(0, TRGame.instance.menuContainer.GetChildCount());
    }

    // Job 11: the world map opens trains (also by their track) and stations, zooms (kept) and pans,
    // builds a track (licence, coins), scraps one (not the last), and closes.
    [Fact]
    public void WorldMap()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train();
        Depart();
        Game.Tap("train_focus_top_button_right");
        Game.Tap("hud_map_button");
        Game.Tap(-80, 60);
        Assert.False(TRGame.instance.isMapShowing());
        Assert.True(Game.Shows("@ 100 MPH"));
        Game.EndTrip(t);
        Game.Frames(3);

        Game.Tap("hud_map_button");
        Assert.True(Has("sprite Images/mapbig 525,-648 1600x1600"));
        Game.Tap("map_zoomin");
        Game.Tap("menu_close");
        Game.Tap("hud_map_button");
        // Closing and reopening the map keeps zoom level 2 in PlayerPrefs, drawing the big map at
        // 3200x3200, twice the first 1600x1600.
        Assert.True(PlayerPrefs.GetFloat("fullZoomLvl") == 2 && Has("sprite Images/mapbig 1050,-1296 3200x3200"));
        Game.Tap("map_zoomin");
        Assert.True(Has("sprite Images/mapbig 258,-320 800x800"));
        Game.Tap("map_zoomin");
        Game.Drag(100, 0, 60, 0);
        // After a drag the map's x is no longer 525, whichever zoom it ends at.
        Assert.False(Has("sprite Images/mapbig 525,"));
        Game.Tap("menu_close");

        Game.Tap("hud_map_button");
        Game.Tap(-40, 40);
        Assert.True(Game.Shows("Regina") && !Game.Shows("Train"));
        // With no licences the Calgary track asks for a licence. Restoring the start region's
        // licence makes it buildable: 3,000 coins is 500 short of 3,500, and 5,000 leaves 1,500.
        TRPlayer.licences.Clear();
        Game.Tap("hud_map_button");
        Game.Tap(-75, 40);
        Say("You need to purchase a North America region license to unlock this track.", "Get License");
        Assert.True(Game.Shows("0 of 6 licenses"));
        Game.Tap("menu_close");
        TRPlayer.licences[TRPlayer.startRegion] = true;
        TRPlayer.coins = 3000;
        Game.Tap("hud_map_button");
        Game.Tap(-75, 40);
        Say("Build a track from Calgary to Regina for 3,500 coins?", "build track");
        Say("You need 500 more coins to build this track.", "continue");
        TRPlayer.coins = 5000;
        Game.Tap(-75, 40);
        Game.Answer("build track");
        Say("Great work! Your railroad network has been expanded to include the city of Calgary!", "continue");
        Assert.Equal(1500, TRPlayer.coins);
        Assert.True(TRCities.cityWithID(48).unlocked && TRCities.cityWithID(27).shouldShow);

        Game.Tap(20, 0);
        Say("Scrap and sell this track between Minneapolis and Winnipeg for 400 coins?", "sell track");
        Game.Tap(-40, 20);
        Game.Answer("sell track");
        Assert.Equal(2300, TRPlayer.coins);
        Assert.False(TRTracks.trackWithID(82).unlocked || TRCities.cityWithID(53).unlocked);
        Game.Tap(-75, 40);
        // Once the other track is sold, the Calgary track is the only one left, so scrapping it is
        // refused.
        Say("Cannot scrap track, you must keep at least one track section open at all times!", "Continue");
        Game.Tap("menu_close");
        Assert.False(TRGame.instance.isMapShowing());
    }

    // Job 12: the train info menu renames, adds engines and fuel cars from the yard (none, maximum),
    // swaps the engine (coins, capacity), cycles the colour, tells the engine, shuts down (not the last).
    [Fact]
    public void TrainInfo()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train();
        // The yard holds two engines of type 1 and one of type 2; the two 5-car jobs load 10 cars.
        TRYard.addItem(1, TRYardType.engine, 2);
        TRYard.addItem(2, TRYardType.engine, 1);
        t.jobs.Add(new TRJobInfo(5, 54, 52, 5, TRJobType.Standard, 31));
        t.jobs.Add(new TRJobInfo(5, 54, 52, 5, TRJobType.Standard, 32));
        // a train picked from the trains list: the X on its info closes every menu and hides itself
        Game.Tap("trainlist_button2");
        Game.Tap(0, 53);
        Game.Tap("station_focus_traininfo_button");
        Game.Tap("menu_close");
        Assert.Empty(TRMenuContainer.menus);
        Assert.False(TRGame.instance.gameHud.isShowingClose());
        Game.Tap("station_focus_traininfo_button");
        Game.Tap("Prairie Steamer");
        // The typed name is upper-cased and cut to 20 characters: "Night Owl Express Line Co"
        // becomes "NIGHT OWL EXPRESS LI".
        Game.Type("Night Owl Express Line Co\n");
        Assert.Equal("NIGHT OWL EXPRESS LI", t.name);
        Assert.True(Has("label \"NIGHT OWL EXPRESS LI\" 0,73"));

        // The button labels show current/max: no fuel cars in the yard, then one yard engine added
        // (2/2), then a third refused. The yard count of type 1 drops from 2 to 1.
        Game.Tap("add Fuelcar (0/2)");
        Say("You do not have any Prairie Steamer Fuelcars in your Yard, sorry!", "ok");
        Game.Tap("Add Engine (1/2)");
        Say("Add a Prairie Steamer engine from your Yard to this train?", "yes");
        Game.Tap("add Engine (2/2)");
        Game.Answer("yes");
        Say("You have the maximum number of Engines on this train!", "ok");
        Assert.Equal(12, t.maxCars());
        Assert.Equal(1, TRYard.getYardInfo(1, TRYardType.engine).count);

        TRPlayer.coins = 2000;
        Game.Tap("Swap Engine");
        Say("Swap this Prairie Steamer engine out for another engine type in your yard at a cost of 2,500 coins?", "yes");
        Say("You need 500 more coins to swap engines.", "OK");
        TRPlayer.coins = 5000;
        Game.Tap("Swap Engine");
        Game.Answer("yes");
        Game.Tap("Iron Horse Engine");
        // The 9-car Iron Horse is refused while 10 cars are aboard; dropping one 5-car job lets
        // the swap through. Both type-1 engines return to the yard (1 + 2 = 3), and 5,000 - 2,500
        // = 2,500 coins remain.
        Say("The engine you've selected can only carry 9 cars.", "continue");
        t.jobs.RemoveAt(0);
        Game.Tap("Iron Horse Engine");
        Assert.Equal(2, t.engineInfo.engineID);
        Assert.Equal(2500, TRPlayer.coins);
        Assert.Equal(3, TRYard.getYardInfo(1, TRYardType.engine).count);

        Color c = t.trainColor;
        Game.Tap("train_focus_top_button_right");
        Assert.NotEqual(c, t.trainColor);
        Game.Tap("info_button");
        Say("NIGHT OWL EXPRESS LI  Speed: 115 MPH Capacity: 9 cars Fuel: 170 Max engines: 2 Max fuelcars: 2", "Continue");
        Game.Tap("shutdown line");
        // Shutdown frees track 83 (owner -1) and returns the type-2 engine to the yard. The second
        // shutdown is refused because one railroad is left.
        Game.Answer("Shutdown");
        Assert.Single(TRPlayer.trains);
        Assert.Equal(-1, TRTracks.trackWithID(83).ownerID);
        Assert.Equal(1, TRYard.getYardInfo(2, TRYardType.engine).count);
        Assert.True(Game.Shows("Regina") && !Game.Shows("Train"));
        TRGame.viewTrain(Game.Train());
        Game.Tap("station_focus_traininfo_button");
        Game.Tap("shutdown line");
        Game.Answer("Shutdown");
        Assert.Equal("Cannot shutdown railroad, you must have at least one railroad in operation!", Game.DialogText());
        Game.Answer("Continue");

        // on a desktop the name is typed to the game, and Enter lets the cloud sync again
        SystemInfo.deviceType = DeviceType.Desktop;
        Game.Tap(Game.Train().name);
        Game.Type("Owl\n");
        Assert.Equal("OWL", Game.Train().name);
        Assert.False(TRGame.blockPlaySync);
    }

    // Job 13: the station menu shows the stockyard and its cars, and sells the upgrade for bux.
    [Fact]
    public void StationInfo()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRCities.cityWithID(54).layovers.Add(new TRJobInfo(5, 53, 52, 3, TRJobType.Standard, 41));
        Game.Tap("station_focus_station_button");
        Assert.True(Game.Shows("North America") && Game.Shows("Stockyard: 3/5 cars") && Game.Shows("3x Sleeper Car to Winnipeg") && Game.Shows("+5 cars for 10 bux"));
        Game.Tap("Upgrade");
        Say("Upgrade the number of cars you can leave in this station's stockyard by 5 for 10 bux?", "Upgrade");
        // The 10-bux upgrade must leave 0 bux, so the booted player holds exactly 10. The second
        // try opens the shop and keeps maxLayovers at 10.
        Assert.Equal(0, TRPlayer.bux);
        Assert.True(Game.Shows("Stockyard: 3/10 cars"));
        Game.Tap("Upgrade");
        Game.Answer("Upgrade");
        Say("You need 10 more bux to upgrade this stockyard.", "Get Bux");
        Assert.True(Game.Shows("SHOP"));
        Assert.Equal(10, TRCities.cityWithID(54).maxLayovers);
    }

    // A trip keeps the times it left with: the wear counted at departure (the train breaks on the way)
    // must not stretch it, running or arrived, when the trains list opens.
    [Fact]
    public void TripKeepsItsTimesWhenTheTrainWearsOut()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo t = Game.Train();
        TRPlayer.xp = 6000;
        TRTips.FromBlock("0,1,2,3,4,5,6");
        // With 6,000 xp and lastRepair set to 2950, the train is expected to break during this
        // trip; the tips are marked seen so none shows.
        t.lastRepair = 2950;
        Depart();
        DateTime end = t.trip.endTime;
        Game.Tap("trainlist_button2");
        Assert.True(Game.Shows("Winnipeg: 4m 4"));
        // Opening the trains list must not recompute the end time, neither while the train runs
        // nor after it arrived broken, when it stays fully traveled.
        Assert.Equal(end, t.trip.endTime);
        Game.Tap("menu_close");
        Game.EndTrip(t);
        Game.Frames(3);
        Assert.True(t.isBroken());
        end = t.trip.endTime;
        Game.Tap("trainlist_button2");
        Assert.Equal(end, t.trip.endTime);
        Assert.Equal(1f, t.trip.percentTraveled());
    }

    // the first train leaves Regina for Winnipeg
    private static void Depart()
    {
        // The map point (-20,-22) picks Winnipeg as the destination from Regina.
        Game.Tap("station_focus_jobs_button");
        Game.Tap(-20, -22);
        Game.Tap("depart_button");
    }

    // a line on screen starts so
    private static bool Has(string line)
    {
        // Screen lines are indented by two spaces, so the prefix includes them.
        return Game.Screen().Exists(l => l.StartsWith("  " + line));
    }

    // the dialog says text; answer it
    private static void Say(string text, string answer)
    {
        // DialogText must equal the text exactly; partial checks use Assert.Contains instead.
        Assert.Equal(text, Game.DialogText());
        Game.Answer(answer);
    }

    // the centre of the sprite of that element at that height
    private static Vector2 Position(string element, float y)
    {
        // The y match uses "," + y + " ", so the y must be written exactly as the screen line
        // writes it (-24, not -24.0).
        string line = Game.Screen().Find(l => l.StartsWith("  sprite " + element + " ") && l.Contains("," + y + " "));
        Assert.NotNull(line);
        // Splitting "  sprite name x,y wxh" on spaces gives two leading empty entries, so index 4
        // is "x,y".
        string[] xy = line.Split(' ')[4].Split(',');
        return new Vector2(float.Parse(xy[0]), float.Parse(xy[1]));
    }
}

// Jobs 14-26: the menus behind the HUD's menu button, driven by taps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Area730.Notifications;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Opens the HUD menu and then taps a button inside it, so each call starts from the main menu
    /// whatever was open before.
    /// </summary>
    static void Menu(string button)
    {
        Game.Tap("hud_menu_button");
        Game.Tap(button);
    }

    // a label with exactly this text is on screen
    static bool Label(string text)
    {
        // The name has to follow the opening quote and the closing quote has to be followed by a
        // space, so the match is exact: Label("on") finds `  label "on" ` but not `  label "Music
        // on" `. Newlines are written as backslash-n because that is how screen lines show them.
        return Game.Screen().Exists(l => l.StartsWith("  label \"" + text.Replace("\n", "\\n") + "\" "));
    }

    // the label drawn next after this one (a value beside its header)
    static string After(string header)
    {
        List<string> s = Game.Screen();
        // The header must be on screen and have a label after it. Otherwise the Find result is
        // null and the Substring call below throws.
        int i = s.FindIndex(l => l.StartsWith("  label \"" + header + "\" "));
        string next = s.GetRange(i + 1, s.Count - i - 1).Find(l => l.StartsWith("  label"));
        // The prefix `  label "` is 9 characters long, so the value runs from index 9 to the
        // line's last quote. For `  label "2" ...` the last quote is at 10, which gives length 1
        // and the value "2".
        return next.Substring(9, next.LastIndexOf('"') - 9);
    }

    static int Count(string element)
    {
        // The trailing space means only sprites named exactly this are counted, not longer names
        // that start with it.
        return Game.Screen().FindAll(l => l.StartsWith("  sprite " + element + " ")).Count;
    }

    /// <summary>
    /// Scans only the menu's direct children and returns the alpha of the first button whose sprite
    /// element has this name.
    /// </summary>
    static float Alpha(TRMenu menu, string element)
    {
        for (int i = 0; i < menu.GetChildCount(); i++)
        {
            TRButton b = menu.GetChildAt(i) as TRButton;
            if (b != null && b.sprite.element.name == element) return b.sprite.alpha;
        }
        // An absent element gives -1, which lies outside the 0–1 alpha range, so any Assert.Equal
        // on an alpha fails rather than passing by accident.
        return -1;
    }

    /// <summary>
    /// Polls up to 1000 times, sleeping 10 ms and running frames on each pass, so it gives up after
    /// at least ten seconds.
    /// </summary>
    static void Until(Func<bool> done, string what)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            Thread.Sleep(10);
            Game.Frames();
        }
        // The condition is checked once more here so one that turns true on the last pass still
        // passes; `what` is the failure message.
        Assert.True(done(), what);
    }

    static int Neighbour(int cityID)
    {
        // Takes the first track touching the city and returns its other end, so the city must have
        // at least one track.
        TRTrack track = TRTracks.tracksWithCityID(cityID)[0];
        return (track.cityAID == cityID) ? track.cityBID : track.cityAID;
    }

    // the train sets off on the clock from a neighbouring city to this one
    static void Trip(TRTrainInfo t, int cityID, DateTime start)
    {
        TRTrip trip = new TRTrip();
        trip.trainID = t.trainID;
        // The trip starts and ends at the neighbour with a single leg into the given city, and
        // startTime is set before updateEndTime runs.
        trip.startCityID = trip.endCityID = Neighbour(cityID);
        trip.addLeg(cityID);
        trip.startTime = start;
        trip.updateEndTime();
        t.trip = trip;
    }

    // the game's arrival code unloads and pays these jobs
    static void Arrive(TRTrainInfo t, int cityID, params TRJobInfo[] jobs)
    {
        // The trip is dated an hour back, so for any leg shorter than that it is already over when
        // HandleTrainUpdates looks at the train.
        Trip(t, cityID, DateTime.Now.AddHours(-1));
        // The jobs are added to whatever the train already carries, after the trip is in place.
        t.jobs.AddRange(jobs);
        TRGame.instance.HandleTrainUpdates();
        Game.Settle();
    }

    // Job 14: 11 buttons; Craft, New RR, Event dimmed and shut below level 2; badges.
    [Fact]
    public void MainMenuShowsElevenButtonsLocksAndBadges()
    {
        if (Game.Fresh(this)) return;
        // The ad offer is made before boot, so it is available when the Shop button's badge is
        // first drawn.
        FyberPlugin.RewardedVideoRequester.OfferAdForTest();
        Game.BootPastTutorial();
        Game.Tap("hud_menu_button");
        // The message of each failed check is the missing button's name.
        foreach (string b in "Options,New RR,Licenses,Stats,Event,Craft,Shop,Bank,Awards,More Games,Guide".Split(',')) Assert.True(Label(b), b);
        TRMenu menu = TRMenuContainer.menus[0];
        // At the starting level the three locked buttons are drawn at 0.2 alpha, while an open one
        // such as Options is drawn at 1.
        foreach (string e in new[] { "menu_craft", "menu_newrr", "menu_events" }) Assert.Equal(0.2f, Alpha(menu, e));
        Assert.Equal(1f, Alpha(menu, "menu_options"));
        // the Shop's, and the trains list's for the train that has arrived
        Assert.Equal(2, Count("badge"));
        Assert.True(Label("!"));
        Game.Tap("menu_craft");
        Game.Tap("menu_newrr");
        Game.Tap("menu_events");
        // None of the three locked taps pushed a menu, so only the main menu is on the stack.
        Assert.Single(TRMenuContainer.menus);

        // Enough xp to lift the level lock. The menu is closed and reopened so it is rebuilt at
        // the new level.
        TRPlayer.xp = 1000;
        Game.Tap("menu_close");
        Game.Tap("hud_menu_button");
        Assert.Equal(4, Count("badge"));
        // The event button's label counts the deliveries still needed, that is the goal minus
        // those already made.
        Assert.True(Label((TREvents.EventGoal - TREvents.TotalDelivered()).ToString()));
        Game.Tap("menu_craft");
        // Craft is now pushed as the second menu on the stack, at index 1.
        Assert.IsType<TRCraftMenu>(TRMenuContainer.menus[1]);
    }

    // Job 15: sound toggles, notifications honoured on leaving, sign-in, delete twice.
    [Fact]
    public void OptionsToggleSoundNotificationsAndDeleteTheGame()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        // Puts a trip under way when the game pauses, so the check on scheduled notifications
        // below has a trip in place.
        Trip(Game.Train(1), 52, DateTime.Now);
        Menu("menu_options");
        Assert.True(Label("Music on") && Label("sfx on") && Label("on"));
        // a track that ends is followed by the next
        Assert.Contains("audio music1", AudioSource.Describe());
        ((AudioSource)typeof(NBSoundManager).GetField("_music", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Stop();
        // One frame is enough for the sound manager to notice the stopped source and start the
        // next track.
        Game.Frames();
        Assert.Contains("audio music2", AudioSource.Describe());
        Game.Tap("Music on");
        Assert.True(NBSoundManager.isMusicMuted && Label("Music off"));
        Assert.DoesNotContain(AudioSource.Describe(), l => l.StartsWith("audio music"));
        Game.Tap("sfx on");
        Assert.True(NBSoundManager.isSFXMuted && Label("SFX off"));
        // Tapping "on" turns notifications off, and the pref becomes 0; the default of 1 covers a
        // pref that was never written.
        Game.Tap("on");
        Assert.Equal(0, PlayerPrefs.GetInt("Android_Notifs", 1));
        // Notifications are scheduled only on pausing, so the choice is checked across a pause in
        // each state.
        Game.Pause(true);
        Assert.Empty(AndroidNotifications.scheduled);
        // After the first tap the button reads "off", and tapping it turns notifications back on.
        Game.Tap("off");
        Game.Pause(true);
        Assert.NotEmpty(AndroidNotifications.scheduled);

        // the sign-in stand-in never signs in: the button stays
        Game.Tap("google");
        Assert.Equal(1, Count("google"));
        Assert.False(PlayerPrefs.HasKey("Google_Play"));

        // Deliveries are made first so the reset can be seen clearing them.
        TREvents.MakeDeliveries(5);
        Game.Tap("delete");
        Assert.StartsWith("Are you positive you want to delete your game?", Game.DialogText());
        // Deleting takes two confirmations: "Delete" in the first dialog and then "Reset" in the
        // second.
        Game.Answer("Delete");
        Assert.Equal("Seriously? You want to start the whole game over?", Game.DialogText());
        Game.Answer("Reset");
        // After the reset the game is back at 5000 coins, 0 xp and no event deliveries, with every
        // menu closed and the tutorial started again.
        Assert.True(TRPlayer.coins == 5000 && TRPlayer.xp == 0 && TREvents.TotalDelivered() == 0);
        Assert.Empty(TRMenuContainer.menus);
        Assert.Contains("Tap the list button", Game.TutorialText());
    }

    // Job 16: yard engine, price (too few coins), a city tapped on the map: a new train.
    [Fact]
    public void NewRailroadFromAYardEngineIsPlacedOnTheMap()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRPlayer.xp = 1000;
        TRYard.addItem(1, TRYardType.engine, 1);
        // 1000 coins is below the 2,829 price, so the first Yes is refused.
        TRPlayer.coins = 1000;
        Menu("menu_newrr");
        Assert.True(Label("Select an engine from your yard"));
        Game.Tap("Prairie Steamer Engine");
        Assert.Equal("Start a new railroad with a Prairie Steamer Train for 2,829 coins?", Game.DialogText());
        Game.Answer("Yes");
        Assert.Equal("You do not have enough coins to start a new railroad.", Game.DialogText());
        Game.Answer("ok");

        TRPlayer.coins = 5000;
        Game.Tap("Prairie Steamer Engine");
        Game.Answer("Yes");
        Assert.Equal("Select the city to start your new railroad in!", Game.DialogText());
        Game.Answer("Continue");
        Rect dot = TRCities.cityWithID(52).cityDot.GlobalRect();
        // Taps the centre of city 52's dot, for example at x plus half the width.
        Game.Tap(dot.x + dot.width / 2, dot.y + dot.height / 2);
        // A third train, at index 2, now ends its trip in city 52, and coins are 5000 − 2829 =
        // 2171.
        Assert.True(TRPlayer.trains.Count == 3 && Game.Train(2).trip.endCityID == 52 && TRPlayer.coins == 2171);
        // drawn on the map at the end of its leg, in the city it was placed in
        Assert.Equal(TRTracks.trackWithID(Game.Train(2).trip.legs[0].trackID).distance, Game.Train(2).trip.distanceOnLeg());
        // Placing the railroad used up the yard engine.
        Assert.Equal(0, TRYard.getYardInfo(1, TRYardType.engine).count);
        Assert.True(Label(TRCities.cityWithID(52).name));
    }

    // Job 17: owned says so; too few coins leads to the Bank; all six is FullyLicensed.
    [Fact]
    public void LicensesAreBoughtForFiftyThousandCoinsEach()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        Menu("menu_licenses");
        // One licence is owned at the start, and each further one costs 50,000 coins.
        Assert.True(Label("1 of 6 licenses") && Label("50,000 coins per license"));
        Game.Tap("license_NorthAmerica");
        Assert.Equal("You already own the license for North America", Game.DialogText());
        Game.Answer("continue");
        Game.Tap("license_Europe_locked");
        Game.Answer("buy");
        // "45,000 more" means the player holds 5,000 at this point, which is 50,000 − 45,000.
        Assert.Equal("You need 45,000 more coins to buy this license.", Game.DialogText());
        Game.Answer("Get Coins");
        // The Bank is pushed as the third menu, after the main menu and Licenses.
        Assert.IsType<TRBankMenu>(TRMenuContainer.menus[2]);
        Game.Tap("menu_close");

        // 250,000 is exactly five licences at 50,000 each, so the coins end at 0.
        TRPlayer.coins = 250000;
        Menu("menu_licenses");
        foreach (string region in new[] { "Europe", "Asia", "SouthAmerica", "Africa", "Oceania" })
        {
            Game.Tap("license_" + region + "_locked");
            Game.Answer("buy");
            Assert.StartsWith("Congratulations, you now have a license", Game.DialogText());
            Game.Answer("Continue");
        }
        Assert.True(Label("6 of 6 licenses"));
        Assert.Equal(0, TRPlayer.coins);
        Assert.True(NBAchievement.IsComplete(TRAchievementType.FullyLicensed));
        // The achievement is reported to Play Games with a progress of 100.
        Assert.Contains(("FullyLicensed", 100.0), PlayGamesPlatform.reported);
    }

    // Job 18: bux for coins; too few bux offers Get Bux, which opens the Shop.
    [Fact]
    public void BankExchangesBuxForCoins()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        Menu("menu_bank");
        Assert.True(Label("100 bux for 13,000 coins"));
        // Taps the exchange row by its position. The dialog text shows that this row trades 10 bux
        // for 1,000 coins.
        Game.Tap(71, 40);
        Assert.Equal("Exchange 10 bux for 1,000 coins?", Game.DialogText());
        Game.Answer("yes");
        // The player's 10 bux are spent, and the coins label reads 5,000 + 1,000 = 6,000.
        Assert.True(TRPlayer.bux == 0 && Label("6,000"));
        // With 0 bux left, this row asks for 50 more bux.
        Game.Tap(71, 10);
        Assert.Equal("You need 50 more bux for this exchange.", Game.DialogText());
        Game.Answer("Get Bux");
        Assert.True(Label("SHOP"));
    }

    // Job 19: a video for 2 bux, else none; purchases fail unpaid unless completed.
    [Fact]
    public void ShopOffersAVideoAndContactsTheBillingStandIn()
    {
        if (Game.Fresh(this)) return;
        FyberPlugin.RewardedVideoRequester.OfferAdForTest();
        Game.BootPastTutorial();
        Menu("menu_bux");
        Assert.True(Label("2 free bux"));
        Game.Tap(-85, 10);
        Assert.Equal(" Watch a short video and earn 2 free Bux?", Game.DialogText());
        Game.Answer("Free Bux");
        Assert.Equal("  Thanks for watching, here are 2 free bux!", Game.DialogText());
        Game.Answer("continue");
        // 12 is the starting 10 bux plus the 2 earned from the video.
        Assert.Equal(12, TRPlayer.bux);
        Game.Tap(-85, 10);
        // The ad was offered only once, so a second tap finds no video.
        Assert.Equal("Sorry no free offers at this time, check back later!", Game.DialogText());
        Game.Answer("Continue");

        Game.Tap(0, 10);
        // A purchase fails unless the next one has been set to complete.
        Assert.Equal("Purchase failed :(", Game.DialogText());
        Game.Answer("continue");
        Unibiller.CompleteNextPurchaseForTest();
        Game.Tap(0, 10);
        Assert.Equal("VelreBex thanks you for your support!", Game.DialogText());
        // 112 is 12 plus the 100 bux this package gives.
        Assert.Equal(112, TRPlayer.bux);
        Game.Answer("Continue");

        // A 120-pixel drag to the left scrolls the shop; once it settles, the free-bux cell is off
        // screen and the crates cell is showing.
        Game.Drag(60, 10, -60, 10);
        Game.Settle();
        Assert.False(Label("2 free bux"));
        Assert.True(Label("10 crates"));
    }

    // Job 20: crates (none, too few bux), craft from parts, no friend code, sell.
    [Fact]
    public void CraftOpensCratesCraftsEnginesAndSellsFromTheYard()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRPlayer.xp = 1000;
        Menu("menu_craft");
        Assert.True(Label("Crates 1") && Label("Parts 0") && Label("Yard 0"));
        Game.Tap(71, 17);
        // The crate holds one of two engines' parts, picked at random, so either name is accepted.
        Assert.Matches("You found a (Prairie Steamer|Iron Horse) part!", Game.DialogText());
        Game.Answer("ok");
        Assert.True(Label("Crates 0") && Label("Parts 1"));
        Game.Tap(71, 17);
        Assert.Equal("You have no crates to open!", Game.DialogText());
        Game.Answer("ok");
        // Adds a crate that cannot be opened for free, so the tap below asks for bux the player
        // lacks.
        TRCrates.addCrate(1, 1);
        Game.Tap(71, 17);
        Assert.Equal("You do not have enough bux to open this crate.", Game.DialogText());
        Game.Answer("ok");

        TRParts.addParts(1, 4);
        // The count is read rather than assumed because the crate may already have given a Prairie
        // Steamer part.
        int parts = TRParts.partsForEngineID(1).count;
        Game.Tap("station_focus_station_button");
        Assert.True(Label("Parts: " + parts + " / 4"));
        Game.Tap("craft_button");
        Game.Answer("Engine");
        Assert.Equal("      Craft a new Prairie Steamer Engine and place in your yard for 4 parts?", Game.DialogText());
        Game.Answer("Yes");
        // Crafting uses four parts and hides the craft button.
        Assert.Equal(parts - 4, TRParts.partsForEngineID(1).count);
        Assert.False(FScreenDump.Find("craft_button", out _));
        Game.Tap("gift_button");
        Assert.Equal("You have not been assigned a friend code yet. Please try again later.", Game.DialogText());
        Game.Answer("Continue");

        Game.Tap("station_focus_traininfo_button");
        Game.Tap("sell_button");
        Assert.Equal("   Sell a Prairie Steamer engine for 3,800 coins?", Game.DialogText());
        Game.Answer("sell");
        // 8800 is the starting 5000 coins plus the 3,800 paid for the sale, and the crafted engine
        // leaves the yard.
        Assert.Equal(8800, TRPlayer.coins);
        Assert.Equal(0, TRYard.getYardInfo(1, TRYardType.engine).count);
        // a fuel car's info is the fuel car's
        TRYard.addItem(1, TRYardType.fuel, 1);
        // The Craft menu is closed and reopened so the fuel car just added to the yard is listed.
        Game.Tap("menu_close");
        Menu("menu_craft");
        Game.Tap("station_focus_traininfo_button");
        Game.Tap("info_button");
        Assert.Contains("Base Fuel: 300", Game.DialogText());
    }

    // Job 21: story, goal, progress; event jobs count; the goal pays 20 bux and a crate.
    [Fact]
    public void DailyEventCountsEventJobsAndPaysAtTheGoal()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRPlayer.xp = 1000;
        TREventInfo ev = TREvents.CurrentEvent();
        int goal = TREvents.EventGoal, city = TREvents.eventCityId;
        Menu("menu_events");
        // City names may wrap, so escaped newlines on screen are turned into spaces before the
        // search.
        Assert.Contains(TRCities.cityWithID(city).name, string.Join(" ", Game.Screen()).Replace("\\n", " "));
        Assert.True(Label("Deliver " + goal + " jobs and earn a\nspecial train crate and bux!"));
        Assert.True(Game.Shows("0/" + goal + " jobs delivered\\nTime Left: "));
        Game.Tap("menu_close");

        // When the event's jobs come in, cars travel from the neighbour into the event city;
        // otherwise they travel out of it.
        int from = ev.jobsIn ? Neighbour(city) : city, to = ev.jobsIn ? city : Neighbour(city);
        int bux = TRPlayer.bux, specials = TRCrates.specialCrateCount();
        // goal − 1 cars of the event's car type, plus 3 cars of a different type, which must not
        // count toward the event.
        Arrive(Game.Train(0), to, new TRJobInfo(ev.jobcar, from, to, goal - 1, TRJobType.Standard, 1),
            new TRJobInfo(ev.jobcar == 1 ? 2 : 1, from, to, 3, TRJobType.Standard, 1));
        Menu("menu_events");
        Assert.True(Game.Shows((goal - 1) + "/" + goal + " jobs delivered"));
        Game.Tap("menu_close");

        // Two more event cars bring the total from goal − 1 to goal + 1, which passes the goal.
        Arrive(Game.Train(0), to, new TRJobInfo(ev.jobcar, from, to, 2, TRJobType.Standard, 1));
        Assert.Contains("Congratulations, You've completed the daily event!", Game.DialogText());
        Game.Answer("continue");
        // Reaching the goal pays 20 bux and one special crate, and counts one event in the stats.
        Assert.Equal(bux + 20, TRPlayer.bux);
        Assert.Equal(specials + 1, TRCrates.specialCrateCount());
        Assert.Equal(1, TRStats.events);
        Assert.True(NBAchievement.IsComplete(TRAchievementType.StartingEvent));
        Arrive(Game.Train(0), to, new TRJobInfo(ev.jobcar, from, to, 2, TRJobType.Standard, 1));
        // Cars delivered after the event is complete are not counted: the total stays at goal + 1,
        // and no second dialog appears.
        Assert.Equal(goal + 1, TREvents.TotalDelivered());
        Assert.Null(Game.DialogText());
        // a story of one word is shown like any other, with the rest of the event
        ev.story = "party";
        Menu("menu_events");
        Assert.True(Label("party"));
        Assert.True(Label("You've completed the event!\nCheck back tomorrow for a new one!"));
    }

    // Job 22: the counters; looking at them keeps today's graph data.
    [Fact]
    public void StatsShowTheCountersAndKeepTodaysGraphData()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrack track = TRTracks.trackBetweenCities(52, 54);
        // Train 0 arrives in city 52 from 54 carrying 3 standard cars and a crate job of 2.
        Arrive(Game.Train(0), 52, new TRJobInfo(1, 54, 52, 3, TRJobType.Standard, 1), new TRJobInfo(1, 54, 52, 2, TRJobType.Crate, 1));
        Menu("menu_stats");
        Assert.True(Label("Pocket Trains Level " + TRPlayer.level));
        Assert.Equal("2", After("Railroads"));
        // Miles are the leg's distance, truncated and formatted with thousands separators.
        Assert.Equal(((int)track.distance).ToString("n0"), After("Miles"));
        // 5 cars is the 3 standard cars plus the 2 crate cars.
        Assert.Equal("5", After("Cars"));
        Assert.Equal("2", After("Crates"));
        Assert.Equal("0", After("Bux"));
        Assert.Equal("0", After("Events"));
        // Looking at the stats leaves a single daily entry that holds this arrival's cars and
        // miles.
        Assert.Single(TRStats.daily);
        Assert.Equal(5, TRStats.daily[0].cars);
        Assert.Equal(track.distance, TRStats.daily[0].miles);
    }

    // Job 23: awards done or not; crafting the 4th steamer completes and reports SteamerSet.
    [Fact]
    public void AwardsListEveryAwardAndACompletedOneIsReported()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRPlayer.xp = 1000;
        Menu("menu_awards");
        Assert.True(Label("awards: 0 of 25") && Label("13 cities in Europe"));
        Game.Tap("menu_close");

        TRYard.addItem(2, TRYardType.engine, 1);
        TRYard.addItem(3, TRYardType.engine, 1);
        // With engines 2 and 3 already in the yard, exactly enough parts for engine 4 make one
        // craft complete the set of engines 1 to 4.
        TRParts.addParts(4, TRParts.craftCostForEngineID(4));
        Menu("menu_craft");
        Game.Tap("station_focus_station_button");
        Game.Tap("craft_button");
        Game.Answer("Engine");
        Game.Answer("Yes");
        Assert.True(NBAchievement.IsComplete(TRAchievementType.SteamerSet));
        Assert.Contains(("SteamerSet", 100.0), PlayGamesPlatform.reported);
        Game.Tap("menu_close");

        Menu("menu_awards");
        Assert.True(Label("awards: 1 of 25"));
        // Scrolls at most eight times, each drag moving the list by 100 pixels, until the award
        // comes into view.
        for (int i = 0; i < 8 && !Label("Steamer Set - done"); i++) Game.Drag(0, -40, 0, 60);
        Assert.True(Label("Steamer Set - done") && Label("Own engines 1 to 4"));
    }

    // Job 24: a part gifted to the code in Options arrives at the friend's next check.
    [Fact]
    public void GiftedPartArrivesWhenTheFriendNextStarts()
    {
        if (Game.Fresh(this)) return;
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        // Port 0 asks the system for a free port, and the listener is stopped so the server
        // process can bind to that port.
        free.Stop();
        // tests/bin/<config>/<tfm>/ -> stubs/GiftServer/bin/<config>/<tfm>/
        DirectoryInfo bin = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        // Four parents up from tfm, config, bin and tests reach the directory above tests, and the
        // same config and tfm are reused for the server.
        string dll = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "stubs/GiftServer/bin", bin.Parent.Name, bin.Name, "GiftServer.dll");
        // Uses the dotnet host that runs these tests if that is set, and otherwise uses dotnet
        // from the path.
        ProcessStartInfo psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", new[] { dll, port.ToString() });
        psi.RedirectStandardOutput = true;
        Process server = Process.Start(psi);
        IWebProxy proxy = HttpClient.DefaultProxy;
        try
        {
            // Reading the server's first output line blocks until it has started.
            Assert.StartsWith("GIFT SERVER", server.StandardOutput.ReadLine());
            // Sends the game's HTTP requests through the local server as a proxy. The previous
            // proxy is put back in finally.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
            string playerDir = Path.Combine(Path.GetTempPath(), "pt-" + Guid.NewGuid().ToString("N")), friendDir = playerDir + "-friend";
            // The runs need this order: the friend gets a code, the player gifts a part to that
            // code, and then the friend starts again naming the player's code as sender.
            Game.RunFresh(GetType(), nameof(FriendStarts), friendDir, null);
            Game.RunFresh(GetType(), nameof(PlayerGiftsAPart), playerDir, File.ReadAllText(Path.Combine(friendDir, "code")));
            Game.RunFresh(GetType(), nameof(FriendStarts), friendDir, File.ReadAllText(Path.Combine(playerDir, "code")));
        }
        finally
        {
            HttpClient.DefaultProxy = proxy;
            server.Kill();
            server.WaitForExit();
        }
    }

#pragma warning disable xUnit1013 // run by Game.RunFresh, one player each
    public void FriendStarts(string dir, string from)
    {
        Game.BootPastTutorial(dir);
        if (from == null)
        {
            // The code arrives asynchronously, so it is awaited before Options can show it and it
            // is written for the calling test.
            Until(() => TRPlayer.giftID != null, "no friend code");
            Menu("menu_options");
            Assert.True(Label("Gift Code: " + TRPlayer.giftID));
            File.WriteAllText(Path.Combine(dir, "code"), TRPlayer.giftID);
            // Pausing ends this first session before the next start.
            Game.Pause(true);
            // ten minutes pass before the next start
            PlayerPrefs.SetFloat("TDLastGiftCheck", PlayerPrefs.GetFloat("TDLastGiftCheck") - 600);
            return;
        }
        // The gift dialog appears only after the check made on this start.
        Until(() => Game.DialogText() != null, "no gift");
        Assert.Equal(from + " has sent you 1 Prairie Steamer part.", Game.DialogText());
        Game.Answer("OK");
        Assert.Equal(1, TRParts.partsForEngineID(1).count);
    }

    public void PlayerGiftsAPart(string dir, string to)
    {
        Game.BootPastTutorial(dir);
        TRPlayer.xp = 1000;
        // Two parts: one is gifted and one is left over.
        TRParts.addParts(1, 2);
        Until(() => TRPlayer.giftID != null, "no friend code");
        File.WriteAllText(Path.Combine(dir, "code"), TRPlayer.giftID);
        Menu("menu_craft");
        Game.Tap("station_focus_station_button");
        Game.Tap("gift_button");
        Assert.Equal("Gift one Prairie Steamer part to a friend at a cost of 4 bux?", Game.DialogText());
        Game.Answer("Gift");
        // Taps the code field and types the friend's code into it.
        Game.Tap(0, 20);
        Game.Type(to);
        Assert.True(Label(to));
        // the answer comes while the code dialog still fades out
        Vector2 send;
        Assert.True(FScreenDump.Find("Send", out send));
        // Begin and end are sent by hand, with frames between them, at the Send button's position.
        UnityPlayer.Touch(Game.Pixels(send.x, send.y), TouchPhase.Began);
        Game.Frames();
        UnityPlayer.Touch(Game.Pixels(send.x, send.y), TouchPhase.Ended);
        Game.Frames();
        // Gives the request time to go out before the reply dialog is awaited.
        Thread.Sleep(500);
        Until(() => Game.DialogText() == "Your part has been sent!", "unsent");
        // 6 bux is the starting 10 minus the 4-bux cost, and 1 part is 2 minus the one gifted.
        Assert.True(TRPlayer.bux == 6 && TRParts.partsForEngineID(1).count == 1);
    }

#pragma warning restore xUnit1013

    // Job 25: a tip shows once, when its level is reached.
    [Fact]
    public void TipsShowOnceAtTheirLevel()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        Game.Tap("train_focus_top_button_right");
        // No tip is due at the starting level.
        Assert.Null(Game.DialogText());
        TRPlayer.xp = 3000;
        Game.Tap("train_focus_top_button_right");
        // The event tip shows once the xp reaches its level, and the next tap shows nothing
        // because it is shown only once.
        Assert.Equal("Tip: deliver the daily event's cars to earn a special crate and bux!", Game.DialogText());
        Game.Answer("continue");
        Game.Tap("train_focus_top_button_right");
        Assert.Null(Game.DialogText());

        TRPlayer.xp = 6000;
        Game.Tap("hud_menu_button");
        // The Bank tip is tied to opening the menu and is likewise shown only once.
        Assert.Equal("Tip: short on coins? The Bank trades bux for coins.", Game.DialogText());
        Game.Answer("continue");
        Game.Tap("menu_close");
        Game.Tap("hud_menu_button");
        Assert.Null(Game.DialogText());
    }

    // Job 26: the editor's cheat keys.
    [Fact]
    public void CheatsGiveBuxCoinsXpCratesTracksAndTips()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        Game.Pause(true);
        TRGame game = TRGame.instance;
        // The cheat keys are run with the platform set to the macOS editor.
        Application.platform = RuntimePlatform.OSXEditor;
        UnityPlayer.KeyDown(KeyCode.B, true);
        // B is read from the key state during a frame, while the other cheats are called directly.
        Game.Frames();
        game.Cheat(KeyCode.C);
        game.Cheat(KeyCode.X);
        // 110 bux is the starting 10 plus 100, 15000 coins is 5000 plus 10000, and X raises the
        // player to level 2.
        Assert.True(TRPlayer.bux == 110 && TRPlayer.coins == 15000 && TRPlayer.level == 2);
        game.Cheat(KeyCode.Z);
        Assert.True(TRPlayer.TrainInfoWithId(game.playerData.viewingTrain).isBroken());
        for (int i = 0; i < 3; i++) game.Cheat(KeyCode.P);
        Assert.True(TRCrates.crateCount() == 3 && TRCrates.specialCrateCount() == 1);
        game.Cheat(KeyCode.T);
        Assert.Equal(TRTracks.tracks.Count, TRTracks.UnlockedCount());
        // Unlocking every track writes this saved key, and Backspace deletes it again.
        Assert.True(P31Prefs.hasKey("TRBLOCK"));
        game.Cheat(KeyCode.Backspace);
        Assert.False(P31Prefs.hasKey("TRBLOCK"));

        game.Cheat(KeyCode.Slash);
        Game.Settle();
        // Slash queues every tip, so the loop answers exactly one dialog for each TRTip value.
        for (int i = 0; i < Enum.GetValues(typeof(TRTip)).Length; i++)
        {
            Assert.StartsWith("Tip: ", Game.DialogText());
            Game.Answer("continue");
        }
        Assert.Null(Game.DialogText());
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Area730.Notifications;
using UnityEngine;
using Xunit;

public class StartTests
{
    // Job 1: a new player starts at the station of the train in Regina, the HUD counting coins and bux,
    // and the tutorial pointing at the trains-list button.
    [Fact]
    public void NewPlayerStartsAtAStationWithTheFirstStep()
    {
        if (Game.Fresh(this)) return;
        Game.Boot();
        Assert.True(Game.Shows("\"Regina\""));
        // Quoted, the numbers match whole labels only, so "10" is not found inside a label such as
        // "100 MPH".
        Assert.True(Game.Shows("\"5,000\"") && Game.Shows("\"10\""));
        Assert.Equal(TRTutorialStep.Step1, TRTutorial.CurrentStep());
        Assert.Contains("Tap the list button", Game.TutorialText());
        // the parts list opens empty before the tutorial reaches it
        TRGame.instance.menuContainer.addMenu(new TRPartsList(new Dictionary<string, object>()));
        Game.Frames();
        Assert.True(Game.Shows("You have no parts"));
    }

    // Job 1 where a comma is the decimal separator: the data tables read the same.
    [Fact]
    public void DataTablesReadTheSameWithADecimalComma()
    {
        if (Game.Fresh(this)) return;
        // The current culture is kept so the finally block can put it back; otherwise later tests
        // on this thread would run with a decimal comma.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        // With a dot as the group separator, a culture-dependent parse would read "0.1" as 1,
        // which the bgScroll check below would catch.
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            Game.Boot();
            Assert.Equal("100 MPH", Game.Train().trainSpeedMPH());
            Assert.Equal(1f, new TRJobInfo(1, 54, 52, 1, TRJobType.Standard, 1).valueModifier);
            Assert.Equal(0.1f, TRSceneries.instance().sceneryWithID(1).bgScroll);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // Job 2: quit saves every part of the game; the next start with the same folder brings it all back.
    [Fact]
    public void QuitSavesAndTheNextStartRestoresTheGame()
    {
        // A new folder per run keeps saves from earlier runs out of the second start.
        string dir = Path.Combine(Path.GetTempPath(), "pt-save-" + Guid.NewGuid().ToString("N"));
        // Order matters: the first start writes the save into dir and the second reads it back.
        // nameof keeps both method names checked by the compiler.
        Game.RunFresh(GetType(), nameof(PlayAndQuit), dir);
        Game.RunFresh(GetType(), nameof(StartAgain), dir);
    }

#pragma warning disable xUnit1013 // run by Game.RunFresh, one start each
    public void PlayAndQuit(string dir)
    {
        Game.Boot(dir);
        // Steps 1 to 6 are done, so the restored tutorial must stand at step 7.
        for (TRTutorialStep s = TRTutorialStep.Step1; s <= TRTutorialStep.Step6; s++) TRTutorial.Complete(s);
        TRPlayer.coins = 12345;
        TRPlayer.bux = 67;
        // 4321 xp is past the 3,000 that level 3 needs, so the restart must report level 3.
        TRPlayer.xp = 4321;
        TRPlayer.licences["Europe"] = true;
        TRParts.addParts(3, 2);
        TRYard.addItem(2, TRYardType.fuel, 1);
        TRCrates.addCrate(-1, 2);
        TRStats.AddToday(100, 20, 3);
        NBAchievement.Complete(TRAchievementType.TinyTycoon, 100);
        TRCity regina = TRCities.cityWithID(54);
        regina.maxLayovers = 10;
        // The fourth argument is the car count that is checked after the restart.
        regina.layovers.Add(new TRJobInfo(2, 53, 52, 2, TRJobType.VIP, 77));
        TRTrainInfo train = Game.Train(0);
        train.name = "BLUE LINE";
        train.cycleTrainColor(1);
        train.jobs.Add(new TRJobInfo(5, 54, 53, 3, TRJobType.Standard, 9));
        // Two cities give the trip two legs, which are checked after the restart.
        Game.Send(train, 52, 53);
        Game.Pause(true);
        // Pausing must have written the current block both to PlayerPrefs and to P31Prefs.
        Assert.Equal(TRPlayer.ToBlockStr(), PlayerPrefs.GetString("TRBLOCK"));
        Assert.Equal(PlayerPrefs.GetString("TRBLOCK"), P31Prefs.getString("TRBLOCK"));
    }

    public void StartAgain(string dir)
    {
        Game.Boot(dir);
        // The block read at start must round-trip to the same string.
        Assert.Equal(PlayerPrefs.GetString("TRBLOCK"), TRPlayer.ToBlockStr());
        Assert.Equal(12345, TRPlayer.coins);
        Assert.Equal(3, TRPlayer.level);
        Assert.Equal(2, TRCities.cityWithID(54).layovers[0].numCars);
        Assert.Equal(2, TRPlayer.trains[0].trip.legs.Count);
        Assert.True(Game.Shows("\"12,345\""));
        Assert.True(Game.Shows("\"Regina\""));
        // the tutorial picks up where the train page is: switch trains
        Assert.Equal(TRTutorialStep.Step7, TRTutorial.CurrentStep());
        Assert.NotNull(Game.TutorialText());
    }
#pragma warning restore xUnit1013

    // Job 3: trains that arrived while the player was away are paid on return, and a welcome says what they earned.
    [Fact]
    public void ReturningPaysTheTrainsThatArrivedMeanwhile()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo train = Game.Train(0);
        train.jobs.Add(new TRJobInfo(5, 54, 52, 4, TRJobType.Standard, 3));
        Game.Send(train, 52);
        Game.Frames(70);
        Game.Pause(true);
        // Pausing with a train on its way schedules a notice of its arrival.
        Assert.Contains(AndroidNotifications.scheduled, n => n.body.Contains("arrived in Winnipeg"));
        int coins = TRPlayer.coins;
        Game.EndTrip(train);
        Game.Pause(false);
        Game.Settle();
        Assert.True(TRPlayer.coins > coins);
        // The welcome states the coin gain, formatted with n0 in the current culture, so 12345
        // prints as "12,345".
        Assert.StartsWith("Welcome back! While you were gone your railroads earned: " + (TRPlayer.coins - coins).ToString("n0") + " coins", Game.DialogText());
        Assert.Empty(train.jobs);
    }

    // Leaving schedules no notification when Options turned them off; a clock set back empties the fuel.
    [Fact]
    public void NotificationsOffAndClockSetBack()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        TRTrainInfo train = Game.Train(1);
        Game.Send(train, 52);
        // Notifications are turned off after the train has left, so the setting must count at the
        // moment the game is left.
        PlayerPrefs.SetInt("Android_Notifs", 0);
        Game.Frames(70);
        Game.Pause(true);
        Assert.Empty(AndroidNotifications.scheduled);
        // Pushing the saved "time" 100000 ahead of the clock makes the return look like a clock
        // that was set back.
        PlayerPrefs.SetFloat("time", PlayerPrefs.GetFloat("time") + 100000);
        Game.Pause(false);
        Game.Settle();
        Assert.StartsWith("Space Time Distortion", Game.DialogText());
        Assert.Equal(0, Game.Train(0).currentFuel);
    }

    // Job 4: Escape closes the dialog, goes back from a list, opens the main menu over other menus,
    // and with nothing open asks to quit; Quit ends the program.
    [Fact]
    public void BackKeyClosesGoesBackAndQuits()
    {
        if (Game.Fresh(this)) return;
        Game.BootPastTutorial();
        Game.Tap("trainlist_button2");
        // Escape closes the trains list that the button opened.
        Game.Key(KeyCode.Escape);
        Assert.False(TRGame.instance.gameHud.isShowingClose());
        TRGame.instance.menuContainer.addMenu(new TRBankMenu(new Dictionary<string, object>()));
        Game.Key(KeyCode.Escape);
        // The main menu opens on top, and the bank menu stays under it.
        Assert.IsType<TRMainMenu>(TRGame.instance.menuContainer._menus.GetLastObject());
        // with the main menu on top, back taps the X, which closes every menu
        Game.Key(KeyCode.Escape);
        Assert.Empty(TRGame.instance.menuContainer._menus);
        Assert.False(TRGame.instance.gameHud.isShowingClose());
        Game.Key(KeyCode.Escape);
        Assert.Equal("Would you like to quit?", Game.DialogText());
        // Escape on the quit question dismisses it without quitting.
        Game.Key(KeyCode.Escape);
        Assert.Null(TRDialogQueue.currentDialog());
        Assert.False(UnityPlayer.quitRequested);
        // back twice at once: the question goes while it still pops up
        UnityPlayer.KeyDown(KeyCode.Escape);
        Game.Frames();
        Game.Key(KeyCode.Escape);
        Assert.Null(TRDialogQueue.currentDialog());
        Game.Key(KeyCode.Escape);
        Game.Answer("Quit");
        Assert.True(UnityPlayer.quitRequested);
    }

    // Job 5: cloud data with more xp replaces the game and reloads it; with less, nothing changes.
    [Fact]
    public void CloudDataWithMoreXpReplacesTheGame()
    {
        if (Game.Fresh(this)) return;
        Game.Boot();
        TRPlayer.xp = 100;
        // Saved first so that ours matches what is stored.
        TRPlayer.saveGame();
        string ours = TRPlayer.ToBlockStr();
        TRPlayer.xp = 5000;
        TRPlayer.coins = 777;
        string richer = TRPlayer.ToBlockStr();
        TRPlayer.xp = 10;
        TRPlayer.coins = 5;
        // Blocks taken at xp 100, 5000 and 10. The live game then goes back to xp 100 with 5000
        // coins, so each cloud block is compared against xp 100.
        string poorer = TRPlayer.ToBlockStr();
        TRPlayer.xp = 100;
        TRPlayer.coins = 5000;
        TRPlayer.saveGame();

        // xp 10 is below 100, so the block is ignored and the coins stay 5000.
        TRGame.instance.HandlePlayCloudChange(0, poorer);
        Assert.Equal(5000, TRPlayer.coins);

        TRGame.instance.HandlePlayCloudChange(0, richer);
        // Two frames let the replaced game reload before the HUD is read.
        Game.Frames(2);
        Assert.Equal(777, TRPlayer.coins);
        Assert.True(Game.Shows("\"777\""));
        // Step 42 counts as done after the replace, even though the block was taken with the
        // tutorial unfinished.
        Assert.True(TRTutorial.ItemComplete(TRTutorialStep.Step42));

        // ours has xp 100, below the 5000 now loaded, so the iCloud change leaves the 777 coins in
        // place.
        P31Prefs.setString("TRBLOCK", ours);
        TRGame.instance.HandleIcloudChange(new List<object>());
        Assert.Equal(777, TRPlayer.coins);
    }
}

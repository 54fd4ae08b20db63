/*
 * Holds the saved game: static money, xp, gift and licence fields, plus an instance with the train
 * list, reached through the static instance that the constructor sets. Construction loads from the
 * given block, else from the "TRBLOCK" PlayerPref, else starts a new game. FromBlock and
 * ToBlockStr read and write the top-level keys and hand each part's sub-block to that part's own
 * FromBlock or ToBlock. newGame builds the tutorial world through those same FromBlock calls on
 * hand-made blocks. The level is worked out from xp on every read, not stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The saved game: money, level, railroads and every part of the world they run in.
// Saved to PlayerPrefs "TRBLOCK" (and the cloud copy) as one block, each part under its own key.
public class TRPlayer
{
    /// <summary>
    /// Set by each constructor; the static trains property and ToBlockStr read through it, so a
    /// TRPlayer must exist before they are used.
    /// </summary>
    public static TRPlayer instance;

    public List<TRTrainInfo> _trains = new List<TRTrainInfo>();
    public int viewingTrain;

    public static int coins;
    public static int bux;
    public static string giftID;
    public static Dictionary<string, bool> licences = new Dictionary<string, bool>();
    static int _xp;

    // the region a new player holds a licence for, with the tutorial's cities
    public const string startRegion = "North America";

    public TRPlayer(string blockData)
    {
        instance = this;
        // A null block falls back to the stored save; a new game begins only when neither exists.
        if (blockData == null && PlayerPrefs.HasKey("TRBLOCK"))
        {
            blockData = PlayerPrefs.GetString("TRBLOCK");
        }
        if (blockData == null)
        {
            newGame();
        }
        else
        {
            FromBlock(blockData);
        }
    }

    public static List<TRTrainInfo> trains { get { return instance._trains; } }

    public static int xp
    {
        get { return _xp; }
        set
        {
            _xp = value;
            // Flags the HUD's level for a redraw; FromBlock and newGame set _xp directly and skip
            // this.
            if (TRGame.instance != null) TRGame.instance.redrawLvl = true;
        }
    }

    public static int level
    {
        get
        {
            int l = 1;
            while (xpToLevel(l + 1) <= _xp) l++;
            return l;
        }
    }

    // xp needed to reach a level: 1,000 for level 2, then 2,000 more, 3,000 more...
    public static int xpToLevel(int level)
    {
        // Level 1 needs 0. Example: level 4 needs 500 × 4 × 3 = 6,000.
        return 500 * level * (level - 1);
    }

    public static bool musicEnabled { get { return !NBSoundManager.isMusicMuted; } }
    public static bool soundEnabled { get { return !NBSoundManager.isSFXMuted; } }

    public static TRTrainInfo TrainInfoWithId(int trainID)
    {
        return trains.Find(t => t.trainID == trainID);
    }

    public static TRTrainInfo trainInfo(int trainID)
    {
        return TrainInfoWithId(trainID);
    }

    // Deleting the game from Options: a new player.
    public void HandleGameReset()
    {
        // Deleted first, because a TRPlayer built from a null block reads TRBLOCK when it exists
        // and would load the old save.
        PlayerPrefs.DeleteKey("TRBLOCK");
        TRGame.instance.ReloadGameData(null);
        // Writes the fresh game back, so the store holds it rather than nothing.
        saveGame();
    }

    // The tutorial's start: two railroads, at cities 54 and 53, next to 52; city 48 waits beyond track 67.
    void newGame()
    {
        coins = 5000;
        bux = 10;
        _xp = 0;
        giftID = null;
        // The keys are the held licences; a new game holds only the start region's.
        licences = new Dictionary<string, bool>() { { startRegion, true } };
        // Matches the id of the first train added below.
        viewingTrain = 2;
        // Three cities, each given mlo 5, stored as c0 to c2 under ccount 3.
        TRCities.FromBlock("c0".blockStr("id".blockStr(52) + "mlo".blockStr(5)) + "c1".blockStr("id".blockStr(53) + "mlo".blockStr(5))
            + "c2".blockStr("id".blockStr(54) + "mlo".blockStr(5)) + "ccount".blockStr(3));
        // No track is built yet. This also resets every track's owner, so it must run before
        // startTrain builds the two starting tracks.
        TRTracks.FromBlock("tcount".blockStr(0));
        TRCrates.FromBlock("ccount".blockStr(1) + "c0".blockStr(new TRCrateInfo(1, 1).ToBlock()));
        TRParts.FromBlock(string.Empty);
        TRYard.items.Clear();
        TRStats.FromBlock("ev".blockStr(0) + "mi".blockStr(0) + "ca".blockStr(0) + "cr".blockStr(0) + "bx".blockStr(0) + "dcount".blockStr(0));
        NBAchievement.FromBlock(string.Empty);
        TRTips.FromBlock(string.Empty);
        TRTutorial.Reset();
        TREvents.FromBlock(string.Empty);
        // Called after TREvents.FromBlock has been given an empty block.
        TREvents.CurrentEvent();
        // the train listed first in the trains list (higher id) waits at 54
        _trains.Add(startTrain(2, 54, 52));
        _trains.Add(startTrain(1, 53, 52));
    }

    TRTrainInfo startTrain(int id, int cityID, int fromCityID)
    {
        Dictionary<string, object> book = new Dictionary<string, object>();
        book["id"] = id;
        book["engineId"] = 1;
        book["numTrips"] = 0;
        book["fuel"] = 0;
        book["last"] = 0;
        TRTrainInfo train = new TRTrainInfo(book);
        TRTrack track = TRTracks.trackBetweenCities(fromCityID, cityID);
        // The track between the two cities is built and given to this train as its owner.
        track.unlockTrack();
        track.ownerID = id;
        // The trip runs from fromCityID with one leg to cityID. It is marked complete and
        // offloaded, with its times at the Unix epoch, so the train starts with its trip already
        // finished.
        train.trip.startCityID = train.trip.endCityID = fromCityID;
        train.trip.addLeg(cityID);
        train.trip.startTime = train.trip.endTime = NBUtils.ConvertFromUnixTimestamp(0);
        train.trip.legs[0].legOffload = true;
        train.trip.complete = train.trip.offloadComplete = true;
        return train;
    }

    void FromBlock(string block)
    {
        coins = int.Parse(block.GetBlock("c"));
        bux = int.Parse(block.GetBlock("b"));
        _xp = int.Parse(block.GetBlock("x"));
        giftID = block.GetBlock("g");
        viewingTrain = int.Parse(block.GetBlock("v"));
        licences = new Dictionary<string, bool>();
        // Regions are stored joined by "|"; empty entries are dropped, so an empty list reads back
        // as no licences.
        foreach (string region in block.GetBlock("lic").Split('|', StringSplitOptions.RemoveEmptyEntries))
        {
            licences[region] = true;
        }
        TRCities.FromBlock(block.GetBlock("cities"));
        TRTracks.FromBlock(block.GetBlock("tracks"));
        TREvents.FromBlock(block.GetBlock("events"));
        TRCrates.FromBlock(block.GetBlock("crates"));
        TRParts.FromBlock(block.GetBlock("parts"));
        TRYard.FromBlock(block.GetBlock("yard"));
        TRStats.FromBlock(block.GetBlock("stats"));
        NBAchievement.FromBlock(block.GetBlock("ach"));
        TRTips.FromBlock(block.GetBlock("tips"));
        TRTutorial.FromBlock(block.GetBlock("tut"));
        // The whole loaded block is kept as the tutorial's checkpoint.
        TRTutorial.checkpoint = block;
        int snd = int.Parse(block.GetBlock("snd"));
        // Bit 1 means music muted and bit 2 means sound effects muted; 3 means both.
        NBSoundManager.isMusicMuted = (snd & 1) != 0;
        NBSoundManager.isSFXMuted = (snd & 2) != 0;
        int count = int.Parse(block.GetBlock("tcount"));
        for (int i = 0; i < count; i++)
        {
            // Trains are read from t0 to tcount minus 1 and appended, in saved order, to the new
            // instance's list.
            _trains.Add(new TRTrainInfo(block.GetBlock("t" + i)));
        }
    }

    public static string ToBlockStr()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("x".blockStr(_xp) + "c".blockStr(coins) + "b".blockStr(bux) + "v".blockStr(instance.viewingTrain));
        // Written only when set; the other top-level keys are always written.
        if (giftID != null) sb.Append("g".blockStr(giftID));
        sb.Append("lic".blockStr(string.Join("|", licences.Keys)));
        sb.Append("cities".blockStr(TRCities.ToBlock()) + "tracks".blockStr(TRTracks.ToBlock()) + "events".blockStr(TREvents.ToBlock()));
        sb.Append("crates".blockStr(TRCrates.ToBlock()) + "parts".blockStr(TRParts.ToBlock()) + "yard".blockStr(TRYard.ToBlock()));
        sb.Append("stats".blockStr(TRStats.ToBlock()) + "ach".blockStr(NBAchievement.ToBlock()) + "tips".blockStr(TRTips.ToBlock()));
        sb.Append("tut".blockStr(TRTutorial.ToBlock()) + "snd".blockStr((NBSoundManager.isMusicMuted ? 1 : 0) | (NBSoundManager.isSFXMuted ? 2 : 0)));
        sb.Append("tcount".blockStr(trains.Count));
        for (int i = 0; i < trains.Count; i++)
        {
            // Numbered by list position, so loading rebuilds the same order.
            sb.Append(("t" + i).blockStr(trains[i].ToBlock()));
        }
        return sb.ToString();
    }

    // locally and to the cloud copy (in the middle of the tutorial, as the tutorial keeps it)
    public static void saveGame()
    {
        // The stored block comes from TRTutorial.SaveBlock, not straight from ToBlockStr. The same
        // string goes to PlayerPrefs and to the P31Prefs copy, and synchronize pushes the latter.
        string block = TRTutorial.SaveBlock();
        PlayerPrefs.SetString("TRBLOCK", block);
        P31Prefs.setString("TRBLOCK", block);
        P31Prefs.synchronize();
    }
}

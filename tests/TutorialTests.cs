using System;
using System.IO;
using Xunit;

public class TutorialTests
{
    /// <summary>
    /// Each entry is either a name to tap or an "x y" pair of screen coordinates, in the order the
    /// steps ask for them.
    /// </summary>
    static readonly string[] walk = {
        "trainlist_button2", "0 53", "station_focus_jobs_button", "82 66", "-20 -22", "depart_button",
        "train_focus_top_button_right", "station_focus_jobs_button", "82 66", "82 38", "-100 58", "depart_button",
        "train_boost", "YES", "continue", "hud_map_button", "-35 0", "build track", "continue", "continue",
        "menu_close", "hud_menu_button", "menu_craft", "71 17", "ok", "station_focus_station_button", "craft_button",
        "Engine", "Yes", "station_focus_traininfo_button", "menu_close", "hud_menu_button", "menu_newrr", "0 53",
        "Yes", "Continue", "-70 0", "continue", "station_focus_jobs_button", "10 18", "claim track", "depart_button", "continue"
    };

    // the tap of the walk that a step asks for (the new city's dialog after step 19 takes one more)
    static int TapFor(int step)
    {
        // Step 4 is tap 3. From step 20 on, the index equals the step, so step 26 is tap 26.
        return step <= 19 ? step - 1 : step;
    }

    // taps walk[from] to walk[to - 1]; the tutorial never goes back and always says what to do
    static void Walk(int from, int to)
    {
        int lastStep = 0;
        for (int i = from; i < to; i++)
        {
            string[] xy = walk[i].Split(' ');
            float x;
            // Only a two-part entry whose first part is a number counts as a point, so "build
            // track" and "claim track" are tapped as names.
            if (xy.Length == 2 && float.TryParse(xy[0], out x)) Game.Tap(x, float.Parse(xy[1]));
            else Game.Tap(walk[i]);
            int step = (int)TRTutorial.CurrentStep();
            // Step 0 passes the check without resetting lastStep.
            Assert.True(step == 0 || step >= lastStep, "went back to step " + step + " after " + walk[i]);
            if (step > 0)
            {
                lastStep = step;
                Assert.True(Game.TutorialText() != null || Game.DialogText() != null, "no instruction for step " + step);
            }
        }
    }

    static void Finished()
    {
        Assert.True(TRTutorial.ItemComplete(TRTutorialStep.Step42));
        Assert.Null(TRTutorial._currentTutorial);
        Assert.Equal(3, TRPlayer.trains.Count);
        Assert.True(TRTracks.trackWithID(67).unlocked);
        Assert.Equal(TRPlayer.trains[2].trainID, TRTracks.trackWithID(67).ownerID);
        Assert.Equal(0, TRYard.getYardInfo(1, TRYardType.engine).count);
        // nothing paid twice
        Assert.True(TRPlayer.coins == 2412 && TRPlayer.bux == 20 && TRPlayer.xp == 1196 && TRParts.partsForEngineID(1).count == 0);
    }

    // Job 27: a new player taps what each step highlights, from step 1 to 42. The X, inside the
    // highlight of a job (step 4) or a part (step 26), does not close the list under it.
    [Fact]
    public void NewPlayerWalksTheTutorialThrough()
    {
        if (Game.Fresh(this)) return;
        Game.Boot();
        Walk(0, TapFor(4));
        // The X, tapped inside the highlight of step 4, must leave the list open.
        Game.Tap(133, 72);
        Walk(TapFor(4), TapFor(26));
        Game.Tap(133, 72);
        Walk(TapFor(26), walk.Length);
        Finished();
    }

    // Job 27 and 2: quit in the middle of the tutorial; the next start shows a step to tap where
    // the game stands, and the walk goes on from there to the end.
    [Fact]
    public void QuitInTheMiddleAndStartAgain()
    {
        foreach (int quitAfter in new[] { 10, 14, 23, 40 })
        {
            string dir = Path.Combine(Path.GetTempPath(), "pt-tut-" + Guid.NewGuid().ToString("N"));
            Game.RunFresh(GetType(), nameof(WalkAndQuit), dir, quitAfter);
            Game.RunFresh(GetType(), nameof(StartAgainAndFinish), dir);
        }
    }

#pragma warning disable xUnit1013 // run by Game.RunFresh, one start each
    public void WalkAndQuit(string dir, int step)
    {
        Game.Boot(dir);
        // The +1 includes the tap for that step before quitting.
        Walk(0, TapFor(step) + 1);
        Game.Pause(true);
    }

    public void StartAgainAndFinish(string dir)
    {
        Game.Boot(dir);
        Assert.NotNull(Game.TutorialText());
        // The walk resumes at the tap for the step the restart reports.
        Walk(TapFor((int)TRTutorial.CurrentStep()), walk.Length);
        Finished();
    }
#pragma warning restore xUnit1013
}

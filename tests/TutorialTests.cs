using Xunit;

public class TutorialTests
{
    // Job 27: a new player taps what each step highlights, from step 1 to 42.
    [Fact]
    public void NewPlayerWalksTheTutorialThrough()
    {
        if (Game.Fresh(this)) return;
        Game.Boot();
        string[] walk = {
            "trainlist_button2", "0 53", "station_focus_jobs_button", "82 66", "-20 -22", "depart_button",
            "train_focus_top_button_right", "station_focus_jobs_button", "82 66", "82 38", "-100 58", "depart_button",
            "train_boost", "YES", "continue", "hud_map_button", "-35 0", "build track", "continue", "continue",
            "menu_close", "hud_menu_button", "menu_craft", "71 17", "ok", "station_focus_station_button", "craft_button",
            "Engine", "Yes", "station_focus_traininfo_button", "menu_close", "hud_menu_button", "menu_newrr", "0 53",
            "Yes", "Continue", "-70 0", "continue", "station_focus_jobs_button", "10 18", "claim track", "depart_button", "continue"
        };
        int lastStep = 0;
        foreach (string tap in walk)
        {
            string[] xy = tap.Split(' ');
            float x;
            if (xy.Length == 2 && float.TryParse(xy[0], out x)) Game.Tap(x, float.Parse(xy[1]));
            else Game.Tap(tap);
            int step = (int)TRTutorial.CurrentStep();
            Assert.True(step == 0 || step >= lastStep, "went back to step " + step + " after " + tap);
            if (step > 0)
            {
                lastStep = step;
                Assert.True(Game.TutorialText() != null || Game.DialogText() != null, "no instruction for step " + step);
            }
        }
        Assert.True(TRTutorial.ItemComplete(TRTutorialStep.Step42));
        Assert.Null(TRTutorial._currentTutorial);
        Assert.Equal(3, TRPlayer.trains.Count);
        Assert.True(TRTracks.trackWithID(67).unlocked);
        Assert.Equal(TRPlayer.trains[2].trainID, TRTracks.trackWithID(67).ownerID);
        Assert.Equal(0, TRYard.getYardInfo(1, TRYardType.engine).count);
    }
}

using UnityEngine;
using Xunit;

public class RuleTests
{
    // The save block nests blocks and tells apart keys that start alike (c, c0, c10, ccount).
    [Fact]
    public void BlocksNestAndKeysMatchExactly()
    {
        // Keys that start alike (c, c0, c10, ccount) share a block here, so a lookup must match
        // whole keys.
        string city = "id".blockStr(7) + "jcount".blockStr(1) + "j0".blockStr("c".blockStr(3) + "id".blockStr(5));
        string block = "c0".blockStr(city) + "c10".blockStr("x=1:y") + "ccount".blockStr(11) + "c".blockStr(string.Empty);
        Assert.Equal(city, block.GetBlock("c0"));
        Assert.Equal("5", block.GetBlock("c0").GetBlock("j0").GetBlock("id"));
        Assert.Equal("x=1:y", block.GetBlock("c10"));
        Assert.Equal("11", block.GetBlock("ccount"));
        Assert.Equal(string.Empty, block.GetBlock("c"));
        // No c1, though c10 starts with it.
        Assert.Null(block.GetBlock("c1"));
        // count is not found inside ccount.
        Assert.False(block.HasBlock("count"));
    }

    // Steps only go forward: a Show or Complete out of order is ignored; a page may complete the
    // step after the one showing; a step with no rect is a message; the overlay lets through only taps on its rect;
    // with nothing showing a page may take the tutorial up further on.
    [Fact]
    public void TutorialStepsGoForwardOnly()
    {
        if (Game.Fresh(this)) return;
        // Not past the tutorial, so it begins at its first step.
        Game.Boot();
        Assert.Equal(TRTutorialStep.Step1, TRTutorial.CurrentStep());
        // Both are out of order while step 1 shows, so neither takes effect.
        TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step3, new Rect(0, 0, 10, 10)));
        TRTutorial.Complete(TRTutorialStep.Step29);
        Assert.Equal(TRTutorialStep.Step1, TRTutorial.CurrentStep());
        Assert.False(TRTutorial.ItemComplete(TRTutorialStep.Step29));

        // the list button is highlighted: a tap elsewhere is eaten, a tap on it opens the trains list
        Game.Tap(0, 0);
        Assert.Empty(TRGame.instance.menuContainer._menus);
        Game.Tap("trainlist_button2");
        Assert.Equal(TRTutorialStep.Step2, TRTutorial.CurrentStep());

        // Completing the step after the one showing is allowed, and the showing step stays
        // current.
        TRTutorial.Complete(TRTutorialStep.Step3);
        Assert.True(TRTutorial.ItemComplete(TRTutorialStep.Step3));
        Assert.Equal(TRTutorialStep.Step2, TRTutorial.CurrentStep());
        Assert.Equal("Tap Jobs to see the cars waiting here.", Game.DialogText());
        TRTutorial.Complete(TRTutorialStep.Step2);
        // With nothing showing, CurrentStep reports Step0.
        Assert.Null(TRTutorial._currentTutorial);
        Assert.Equal(TRTutorialStep.Step0, TRTutorial.CurrentStep());

        // A zero rect makes the step a message that is answered with dialog buttons.
        TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step4, new Rect(0, 0, 0, 0)));
        Game.Answer("continue");
        Game.Answer("continue");
        Assert.True(TRTutorial.ItemComplete(TRTutorialStep.Step4));
        Assert.Null(TRDialogQueue.currentDialog());

        // with no step showing, as in a saved game, a page may pick the tutorial up further on
        TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step8, new Rect(0, 0, 10, 10)));
        Assert.Equal(TRTutorialStep.Step8, TRTutorial.CurrentStep());
        Assert.True(TRTutorial.ItemComplete(TRTutorialStep.Step7));
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

public class TRTutorialItem
{
    public TRTutorialStep step;
    public Rect rect;

    public TRTutorialItem(TRTutorialStep step, Rect rect)
    {
        this.step = step;
        this.rect = rect;
    }
}

// The new player's tutorial, steps 1 to 42, on its own stage above everything.
// Show highlights the step's rect with its instruction: taps inside it go through to
// what is under it, the rest are eaten. A step with an empty rect is a message the
// player dismisses. Steps only go forward: a Show or Complete out of order is ignored.
public class TRTutorial : FContainer, FSingleTouchableInterface
{
    public static TRTutorialItem _currentTutorial;
    /// <summary>
    /// The arrays hold 43 entries so steps 1 to 42 index directly. Entry 0 stands for Step0,
    /// meaning no step.
    /// </summary>
    static bool[] _complete = new bool[43];
    static bool[] _shown = new bool[43];

    // The steps a started game's pages and HUD show again, each at the start of a stretch of steps.
    // The game is kept as it was when the last of them showed (or was loaded); a save in the middle
    // of a stretch writes that instead, so a restart goes on from the stretch's start with nothing done twice.
    static readonly TRTutorialStep[] _takenUp = {
        TRTutorialStep.Step1, TRTutorialStep.Step3, TRTutorialStep.Step7, TRTutorialStep.Step8, TRTutorialStep.Step13,
        TRTutorialStep.Step16, TRTutorialStep.Step20, TRTutorialStep.Step21, TRTutorialStep.Step30, TRTutorialStep.Step31
    };
    public static string checkpoint;
    static TRTutorialItem _checkpointItem;

    /// <summary>
    /// Entries are indexed by step number; entry 0 is empty.
    /// </summary>
    static string[] _text = {
        "",
        "Tap the list button to see your railroads.",
        "Tap your first railroad.",
        "Tap Jobs to see the cars waiting here.",
        "Tap the job to load its cars onto your train.",
        "Tap the city on the map to send the train there.",
        "Tap Depart to send your train on its way!",
        "Tap the arrow to switch to your other train.",
        "This train is at a station too. Tap Jobs.",
        "Tap the first job to load it.",
        "Tap the second job to load it too.",
        "Tap the city on the map to go there.",
        "Tap Depart!",
        "Trains take time to arrive. Tap Boost to arrive now.",
        "Tap YES to boost with bux.",
        "Your train has arrived! Its cars earned you coins and xp. You are now level 2!",
        "Tap the map button to see the world map.",
        "Tap the track to the new city.",
        "Tap Build track.",
        "Track built! Your trains can now reach a new city.",
        "Tap X to close the map.",
        "Tap the menu button.",
        "Tap Craft to open your crates.",
        "Tap the button to open a crate.",
        "You found an engine part! Tap ok.",
        "Tap Parts to see your engine parts.",
        "Tap the craft button to build an engine from parts.",
        "Tap Engine.",
        "Tap Yes to craft the engine.",
        "Tap Yard to see your new engine.",
        "Your engine waits in the yard. Tap X to close.",
        "Tap the menu button.",
        "Tap New RR to start a new railroad.",
        "Pick the engine from your yard.",
        "Tap Yes to start the new railroad.",
        "Tap Continue, then pick the city.",
        "Tap the new city to start your railroad there.",
        "Tap continue.",
        "Tap Jobs to load your new train.",
        "Tap the city on the map to plan the route.",
        "Tap claim track to run this track.",
        "Tap Depart!",
        "You're ready to run your railroads. Have fun!"
    };

    FSprite[] _shade = new FSprite[4];
    FSliceSprite _box;
    FLabel _lbl;

    public TRTutorial()
    {
        for (int i = 0; i < _shade.Length; i++)
        {
            _shade[i] = new FSprite("white_pixel");
            _shade[i].color = Color.black.CloneWithNewAlpha(0.5f);
            AddChild(_shade[i]);
        }
        _box = new FSliceSprite("NB_dialog_sliced", 240, 24, 0, 6, 0, 5);
        AddChild(_box);
        _lbl = new FLabel("silkscreen", string.Empty);
        AddChild(_lbl);
        isVisible = false;
    }

    public static bool tutorialShowing { get { return _currentTutorial != null; } }

    public static bool ItemComplete(TRTutorialStep s)
    {
        // A step outside 0 to 42 throws.
        return _complete[(int)s];
    }

    public static TRTutorialStep CurrentStep()
    {
        return _currentTutorial == null ? TRTutorialStep.Step0 : _currentTutorial.step;
    }

    // the step may come now: the one before it is done
    static bool Ready(int n)
    {
        // Steps 0 and 1 are always ready.
        return n <= 1 || _complete[n - 1];
    }

    // When no step is showing (a saved game picking the tutorial up again), the steps before it count as done.
    public static void Show(TRTutorialItem item)
    {
        int n = (int)item.step;
        // Ignored for step 0, for a done step, or for a step whose previous one is not done while
        // another step shows. With nothing showing, any step may show: Show(21) marks steps 1 to
        // 20 done.
        if (n == 0 || _complete[n] || !(Ready(n) || _currentTutorial == null)) return;
        for (int i = 1; i < n; i++)
        {
            _complete[i] = true;
        }
        _currentTutorial = item;
        // This is recorded so a later Complete does not put this step's text up again as a
        // message.
        _shown[n] = true;
        // An empty rect means there is no highlight, so the text comes as a dialog instead.
        if (item.rect.width == 0 && item.rect.height == 0)
        {
            Message(item.step);
        }
    }

    // Also taken for the step right after the one showing, which a page may complete first.
    public static void Complete(TRTutorialStep s)
    {
        int n = (int)s;
        // Accepted when the previous step is done, or when the showing step is n - 1: with 22
        // showing, Complete(23) goes through.
        if (n == 0 || _complete[n] || !(Ready(n) || (int)CurrentStep() == n - 1)) return;
        _complete[n] = true;
        // Completing the showing step clears it. Completing a step that never showed puts its text
        // up as a message.
        if (CurrentStep() == s)
        {
            _currentTutorial = null;
        }
        else if (!_shown[n])
        {
            Message(s);
        }
    }

    public static void CompleteAll()
    {
        for (int i = 1; i < _complete.Length; i++)
        {
            _complete[i] = true;
        }
        _currentTutorial = null;
    }

    public static void CompleteCurrent()
    {
        if (_currentTutorial != null) Complete(_currentTutorial.step);
    }

    static void Message(TRTutorialStep s)
    {
        TRDialog dlg = new TRDialog(_text[(int)s], "continue");
        // Closing the dialog completes s only if s is still the showing step.
        dlg.SignalSelection += (TRDialog d) => { if (CurrentStep() == s) Complete(s); };
        TRDialogQueue.addDialog(dlg);
    }

    public static void Reset()
    {
        _complete = new bool[43];
        _shown = new bool[43];
        _currentTutorial = null;
        checkpoint = null;
    }

    // completed steps are kept with the game; a loaded game never takes progress back,
    // and its pages take the tutorial up again where they are
    public static void FromBlock(string block)
    {
        // Only sets steps, never clears them, so loading adds to progress already made.
        foreach (TRTutorialStep s in NBUtils.enumsFromStr<TRTutorialStep>(block))
        {
            _complete[(int)s] = true;
        }
        _currentTutorial = null;
    }

    static bool TakenUp(TRTutorialItem item)
    {
        return Array.IndexOf(_takenUp, item.step) >= 0;
    }

    // the game to save
    public static string SaveBlock()
    {
        // Mid-stretch, the last checkpoint is saved. With no checkpoint yet, the live game is
        // saved.
        if (_currentTutorial != null && !TakenUp(_currentTutorial) && checkpoint != null) return checkpoint;
        return TRPlayer.ToBlockStr();
    }

    public static string ToBlock()
    {
        List<TRTutorialStep> done = new List<TRTutorialStep>();
        for (int i = 1; i < _complete.Length; i++)
        {
            if (_complete[i]) done.Add((TRTutorialStep)i);
        }
        // Steps 1, 2 and 3 done give "1,2,3".
        return NBUtils.enumsStr(done);
    }

    static bool HasRect(TRTutorialItem item)
    {
        return item != null && (item.rect.width != 0 || item.rect.height != 0);
    }

    // Waits while a dialog is up that does not hold the highlighted rect.
    bool Suspended()
    {
        TRDialog dlg = TRDialogQueue.currentDialog();
        if (dlg == null) return false;
        // Called only after HasRect has checked that a step with a rect is showing, so
        // _currentTutorial is not null here.
        Rect r = _currentTutorial.rect;
        Vector2 centre = new Vector2(r.x + r.width / 2, r.y + r.height / 2);
        for (int i = 0; i < dlg.GetChildCount(); i++)
        {
            FSliceSprite bg = dlg.GetChildAt(i) as FSliceSprite;
            // The dialog's first slice sprite counts as its box. The step stays up when the rect's
            // centre lies inside that box.
            if (bg != null) return !bg.GlobalRect().Contains(centre);
        }
        // A dialog with no slice sprite always suspends the step.
        return true;
    }

    void HandleUpdate()
    {
        TRTutorialItem item = _currentTutorial;
        // kept a frame after the step shows, once the page that showed it has finished (the map unlocks its cities after Show)
        if (item != null && item != _checkpointItem && TakenUp(item))
        {
            _checkpointItem = item;
            checkpoint = TRPlayer.ToBlockStr();
        }
        isVisible = HasRect(item) && !Suspended();
        if (!isVisible) return;

        Rect r = item.rect;
        float hw = Futile.screen.halfWidth, hh = Futile.screen.halfHeight;
        // Four bands shade everything but the rect: above, below, left, right. With hw 240, hh 160
        // and rect (0,0,40,20), the top band starts at y 20 and is 140 high, and the right band
        // starts at x 40 and is 200 wide.
        Place(_shade[0], -hw, r.y + r.height, hw * 2, hh - r.y - r.height);
        Place(_shade[1], -hw, -hh, hw * 2, r.y + hh);
        Place(_shade[2], -hw, r.y, r.x + hw, r.height);
        Place(_shade[3], r.x + r.width, r.y, hw - r.x - r.width, r.height);

        _lbl.text = _text[(int)item.step];
        _box.width = Mathf.Max(_lbl.textRect.width + 16, 60);
        // The text goes to the half of the screen away from the rect: a rect centred below 0 puts
        // the text at the top.
        _box.y = _lbl.y = (r.y + r.height / 2 < 0) ? hh - 24 : -hh + 30;
    }

    static void Place(FSprite s, float x, float y, float w, float h)
    {
        s.anchorX = s.anchorY = 0;
        s.SetPosition(x, y);
        // Clamped to 0 when the rect reaches past the screen edge.
        s.width = Mathf.Max(w, 0);
        s.height = Mathf.Max(h, 0);
    }

    public override void HandleAddedToStage()
    {
        Futile.instance.SignalUpdate += HandleUpdate;
        Futile.touchManager.AddSingleTouchTarget(this);
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        Futile.instance.SignalUpdate -= HandleUpdate;
        Futile.touchManager.RemoveSingleTouchTarget(this);
        base.HandleRemovedFromStage();
    }

    public bool HandleSingleTouchBegan(FTouch touch)
    {
        if (!HasRect(_currentTutorial) || Suspended()) return false;
        // true takes the touch (eaten outside the rect); false lets a touch inside the rect
        // through.
        return !_currentTutorial.rect.Contains(touch.position);
    }

    public void HandleSingleTouchMoved(FTouch touch)
    {
    }

    public void HandleSingleTouchEnded(FTouch touch)
    {
    }

    public void HandleSingleTouchCanceled(FTouch touch)
    {
    }
}

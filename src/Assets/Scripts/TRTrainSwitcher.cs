/*
 * Builds the top HUD strip for one train and keeps it current while it is on stage. The left and
 * right arrows step through TRPlayer.trains by list position, wrapping at both ends, and hand the
 * chosen train to TRGame.viewTrain. Beside them sit the train's name with a colored marker and a
 * fuel bar. A list button carries a badge counting arrived trains, and a level button shows the
 * level and progress toward the next one. While on stage, HandleUpdate runs every frame: it
 * resizes the fuel bar, refreshes the badge, and redraws the level only when
 * TRGame.instance.redrawLvl is set, which updateLvl then clears.
 */
using UnityEngine;
using System.Collections.Generic;

// This is the interface that allows scrolling between a players trains
public class TRTrainSwitcher : FContainer {
    /// <summary>
    /// Nine-slice background; its width places the arrow buttons and its height places the fuel
    /// bar.
    /// </summary>
    private FSliceSprite _bg;
    private int _trainID;
    private TRTrainInfo _trainInfo;
    private FLabel _trainName;
    private FSprite _marker;
    private FSliceSprite _fuelBar;
    private TweenChain _fuelChain;
    public TRButton _listBtn;
    private FSprite _listBadge;
    private FLabel _badgeLbl;
    private FLabel _lvlLbl;
    private FSliceSprite _lvlProgress;
    public TRButton rightBtn;
    public TRButton leftBtn;
    /// <summary>
    /// Width of the fuel bar at a full tank; fuelBarWidth scales it, so 30 of 60 fuel gives 51.
    /// </summary>
    private float _fuelBarWidth = 102.0f;
    /// <summary>
    /// Width of the level progress strip when the current level is fully earned.
    /// </summary>
    private float _lvlProgWidth = 18.0f;

    /// <summary>
    /// Train-specific pieces are still built when hidden, so their fields are never null when
    /// HandleUpdate writes the fuel bar width; they are just not added as children.
    /// </summary>
    public TRTrainSwitcher(int trainId, bool hideSwitcher = false) {
        _trainID = trainId;
        _trainInfo = TRPlayer.TrainInfoWithId(_trainID);
        if(_trainInfo == null)
            hideSwitcher = true;

        _bg = new FSliceSprite("train_focus_top_bg", 170, 24, 0, 35, 0, 35);
        _bg.anchorY = 1;
        if(!hideSwitcher)
            AddChild(_bg);

        rightBtn = new TRButton("train_focus_top_button_right");
        // Puts the button near the right end of the 170-wide background: 85 minus half the button
        // width plus 6; the left button mirrors this with a negated x.
        rightBtn.x = _bg.width / 2 - rightBtn.sprite.width / 2 + 6;
        rightBtn.y = -1;
        rightBtn.anchorY = 1;
        rightBtn.SignalRelease += nextTrain;
        if(!hideSwitcher)
            AddChild(rightBtn);

        leftBtn = new TRButton("train_focus_top_button_left");
        leftBtn.x = -(_bg.width / 2 - leftBtn.sprite.width / 2 + 6);
        leftBtn.y = -1;
        leftBtn.anchorY = 1;
        leftBtn.SignalRelease += preTrain;
        if(!hideSwitcher)
            AddChild(leftBtn);

        // Uses an empty name when hidden, since _trainInfo may be null in that case.
        _trainName = new FLabel("silkscreen", hideSwitcher ? string.Empty : _trainInfo.name);
        _trainName.y = -7;

        if(!hideSwitcher)
            AddChild(_trainName);

        _marker = new FSprite("map_train");
        _marker.color = hideSwitcher ? Color.white : _trainInfo.trainColor;
        _marker.y = -7;
        // Places the marker just left of the centered name: minus half the text width minus half
        // the marker width.
        _marker.x = -(_trainName.textRect.width / 2 + _marker.width / 2);
        if(!hideSwitcher)
            AddChild(_marker);

        _fuelBar = new FSliceSprite("fuelbar", fuelBarWidth, 4, 1, 1, 1, 1);
        _fuelBar.anchorX = 0;
        // With anchorX 0, the bar grows rightward from x -51, so a full 102-wide bar is centered
        // on the strip.
        _fuelBar.x = -51;
        _fuelBar.y = -_bg.height + 7;
        if(!hideSwitcher)
            AddChild(_fuelBar);

        if(_trainInfo != null)
        {
            // The trip is refreshed before complete is read. The bar pulses only for a finished
            // trip with fuel below capacity.
            _trainInfo.trip.checkComplete();
            if(_trainInfo.trip.complete && _trainInfo.currentFuel < _trainInfo.engineInfo.fuelCapacity)
            {
                Tween _fuelAlphaDown = new Tween(this._fuelBar, 0.5f, new TweenConfig().floatProp("alpha", .6f) );
                Tween _fuelAlphaUp = new Tween(this._fuelBar, 0.5f, new TweenConfig().floatProp("alpha", 1f) );
                _fuelChain = new TweenChain();
                // PingPong looping with -1 iterations fades alpha 1 to 0.6 and back repeatedly
                // until HandleRemovedFromStage completes and destroys the chain.
                _fuelChain.setIterations(-1, LoopType.PingPong);
                _fuelChain.append(_fuelAlphaDown).append(_fuelAlphaUp);
                _fuelChain.play();
            }
        }

        _listBtn = new TRButton("trainlist_button");
        // The list button sits against the right screen edge; the level button below mirrors it on
        // the left.
        _listBtn.x = Futile.screen.halfWidth - (_listBtn.width / 2);
        _listBtn.y = 0 - (_listBtn.height / 2);
        _listBtn.SignalRelease += HandleListClick;
        AddChild(_listBtn);

        _listBadge = new FSprite("badge");
        _listBadge.anchorY = 0;
        _listBadge.anchorX = 0;
        // Anchored bottom-left at the button's top-left corner, so the badge overhangs that
        // corner.
        _listBadge.SetPosition(-_listBtn.width/2, _listBtn.height / 2);
        _listBtn.AddChild(_listBadge);

        _badgeLbl = new FLabel("silkscreen", "");
        _badgeLbl.SetAnchor(0.5f, 0.5f);
        _badgeLbl.SetPosition(2.5f, 9.5f);
        _listBtn.AddChild(_badgeLbl);
        // The label starts as an empty string, which differs from any count, so this first call
        // always sets the text, visibility and button art.
        updateBadge();


        TRButton lvlBtn = new TRButton("level_button");
        lvlBtn.x = -Futile.screen.halfWidth + (lvlBtn.width / 2);
        lvlBtn.y = 0 - (lvlBtn.height / 2);
        lvlBtn.SignalRelease += HandleLvlButton;
        AddChild(lvlBtn);
        
        _lvlLbl = new FLabel("silkscreen", ""+TRPlayer.level);
        _lvlLbl.SetPosition(-3.5f, 9.5f);
        lvlBtn.AddChild(_lvlLbl);
        
        // Initial progress width comes from lvlWidth, which is 0 until at least one pixel is
        // earned.
        _lvlProgress = new FSliceSprite("level_slice", lvlWidth(), 3, 0, 0, 0, 0);
        TRGame.Log("progWidth: "+lvlWidth());
        _lvlProgress.anchorX = 0;
        _lvlProgress.x = -12;
        _lvlProgress.y = -.5f;
        lvlBtn.AddChild(_lvlProgress);
        
        TRGame.instance.redrawLvl = false;
    }

    private void HandleLvlButton (TRButton btn)
    {
        // Shows the level, the xp against the xp needed for the next level, and the gap; at 1,500
        // of 2,000 xp it reads "500 xp to level" plus the next level.
        TRDialog _dlg = new TRDialog("Level "+TRPlayer.level.ToString("n0")+"\n\n"+
                                     TRPlayer.xp.ToString("n0")+" / "+TRPlayer.xpToLevel(TRPlayer.level+1).ToString("n0")+" xp\n\n"+
                                     (TRPlayer.xpToLevel(TRPlayer.level+1)-TRPlayer.xp).ToString("n0")+" xp to level "+(TRPlayer.level+1).ToString("n0"), 
                                     "Continue", false, TRDlgEffect.None);

        TRDialogQueue.addDialog(_dlg);
    }
    
    /// <summary>
    /// Maps progress within the current level onto the 18-pixel strip. With levels at 1,000 and
    /// 2,000 xp and 1,500 xp held, 500/1,000 × 18 = 9. Widths under one pixel are forced to 0, so
    /// 1,020 xp (0.36) draws nothing.
    /// </summary>
    private float lvlWidth()
    {
        long todayXp = TRPlayer.xpToLevel(TRPlayer.level+1) - TRPlayer.xpToLevel(TRPlayer.level);
        TRGame.Log("xp level: "+todayXp.ToString());
        long tXP = TRPlayer.xp-TRPlayer.xpToLevel(TRPlayer.level);
        TRGame.Log("xp on level: "+tXP.ToString());
        float retWidth = ((float)tXP/(float)todayXp) * _lvlProgWidth;
        TRGame.Log((float)tXP/(float)todayXp);
        if(retWidth < 1)
        {
            retWidth = 0;
        }
        
        return retWidth;
    }

    private void HandleListClick(TRButton btn) {
        var args = new Dictionary<string, object> ();
        args["title"] = TRPlayer.trains.Count + " railroads";
        TRTrainsList trList = new TRTrainsList (args);
        TRGame.instance.menuContainer.addMenu (trList, true);
    }

    public virtual float fuelBarWidth {
        // Fuel ratio times 102, or 0 when there is no train info, as when hidden or after removal
        // from stage.
        get { return (_trainInfo == null) ? 0f : (((float)_trainInfo.currentFuel / (float)_trainInfo.engineInfo.fuelCapacity) * _fuelBarWidth); }
    }

    public void updateBadge() {
        int arrivedTrains = TRGame.instance.arrivedTrains;
        // Runs every frame, so it compares against the shown text and only touches the label,
        // badge and button art when the count changes. A count above zero shows the badge and
        // swaps to the alternate button image.
        if (!arrivedTrains.ToString().Equals(_badgeLbl.text)) {
            _badgeLbl.text = arrivedTrains.ToString();
            _listBadge.isVisible = (arrivedTrains > 0) ? true : false;
            _badgeLbl.isVisible = _listBadge.isVisible;
            _listBtn.sprite.element = Futile.atlasManager.GetElementWithName((arrivedTrains > 0) ? "trainlist_button2" : "trainlist_button");
        }
    }

    public void updateLvl() {
        _lvlLbl.text = ""+TRPlayer.level;
        _lvlProgress.width = lvlWidth();
        // Clearing the flag keeps HandleUpdate from redrawing again until something sets it.
        TRGame.instance.redrawLvl = false;
    }

    public void updateName() {
        _trainName.text = _trainInfo.name;
        // The text quads are rebuilt here so textRect reflects the new name before the marker is
        // repositioned from its width.
        _trainName.CreateTextQuads();
        _marker.x = -(_trainName.textRect.width / 2 + _marker.width / 2);
        _marker.color = _trainInfo.trainColor;
    }
    
    private void nextTrain (TRButton btn)
    {
        // Zero or one train leaves nothing to switch to.
        if(TRPlayer.trains.Count <= 1)
            return;
        // The current position is looked up by id on each press, so the order of TRPlayer.trains
        // decides the sequence.
        int curTrainId = TRPlayer.trains.IndexOf(TRPlayer.TrainInfoWithId(_trainID));
        // take the modulo of the next trains idx
        int nextTrainId = (curTrainId + 1) % TRPlayer.trains.Count;
        TRGame.viewTrain(TRPlayer.trains[nextTrainId], false);
        NBSoundManager.PlaySound("trainSwitch");
    }

    private void preTrain (TRButton btn)
    {
        if(TRPlayer.trains.Count <= 1)
            return;
        int curTrainId = TRPlayer.trains.IndexOf(TRPlayer.TrainInfoWithId(_trainID));
        int nextTrainId = curTrainId - 1;
        // Stepping back from index 0 wraps to the last train; with 3 trains, 0 goes to 2.
        if(nextTrainId < 0)
        {
            nextTrainId = TRPlayer.trains.Count - 1;
        }
        TRGame.viewTrain(TRPlayer.trains[nextTrainId], false);
        NBSoundManager.PlaySound("trainSwitch");
    }

    private void HandleUpdate() {
        // Per-frame refresh while on stage; fuel, badge and level changes made elsewhere show up
        // here.
        _fuelBar.width = fuelBarWidth;
        updateBadge();
        if(TRGame.instance.redrawLvl)
            updateLvl();
    }

    public override void HandleAddedToStage() {
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage ();
    }
    
    public override void HandleRemovedFromStage() {
        TRGame.Log("TRTrainSwitcher.HandleRemovedFromStage()");
        if(_fuelChain != null)
        {
            _fuelChain.complete();
            _fuelChain.destroy();
        }
        
        // Dropping the reference makes fuelBarWidth return 0 from now on.
        _trainInfo = null;
        
        // Unsubscribing pairs with HandleAddedToStage, so HandleUpdate only runs while the strip
        // is on stage.
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage();
    }
}

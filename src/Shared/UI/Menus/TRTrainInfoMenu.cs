/*
 * Full-screen popup for one train, taken from args["trainInfo"]. It shows an editable name with a
 * blinking cursor, a small engine picture, and buttons to add engines or fuelcars from the yard,
 * swap the engine for coins, shut the line down, and cycle the line color. Each action that
 * changes the train is confirmed through a TRDialog queued on TRDialogQueue, and only button index
 * 1 acts. After a change, SignalReloadTrain(true) is raised so listeners can redraw the train.
 * Tapping the name starts typing: HandleUpdate, subscribed only while on stage, reads keyboard or
 * touch-keyboard text each frame and stores the name when Enter is pressed or the keyboard
 * finishes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Popup menu that displays information on a train and allows for changing its name, line color and parts
public class TRTrainInfoMenu : TRMenu
{
    /// <summary>
    /// The train being edited; shutdown sets it to null after removing the train from
    /// TRPlayer.trains.
    /// </summary>
    private TRTrainInfo trainInfo = null;
    private FLabel _trainName;
    private FLabel _cursor;
    private TweenChain _cursorBlink;
    private TouchScreenKeyboard _touchKeyboard;
    /// <summary>
    /// Name held before editing began, restored if editing ends with an empty name.
    /// </summary>
    private string _oldName;
    /// <summary>
    /// Set by tapping the name and cleared by saveName; HandleUpdate does nothing while it is
    /// false.
    /// </summary>
    private bool _typing = false;
    /// <summary>
    /// Yard stock of the current engine type's engines; yInfoF holds its fuelcars. Both are
    /// null-checked before use and fetched again after a swap.
    /// </summary>
    private TRYardInfo yInfoE;
    private TRYardInfo yInfoF;
    private TRButton addEngine;
    private TRButton addFuel;
    private TRButton swapEngine;
    private TRButton shutDown;
    private TREngine tinyEngine;
    /// <summary>
    /// Yard picker opened for a swap; HandleSwapEnginePick removes it from the menu container once
    /// a pick is applied.
    /// </summary>
    private TRYardList _yardPicker;
    private FSprite _colorSq;
    /// <summary>
    /// Coins charged per engine swap, checked in HandleSwapEngineDlg and deducted in
    /// HandleSwapEnginePick.
    /// </summary>
    private int swapCost = 2500;

    /// <summary>
    /// Raised with true after any change to name, color, loadout or engine.
    /// </summary>
    public event Action<bool> SignalReloadTrain;

    public TRTrainInfoMenu(Dictionary<string, object> args) : base(args)
    {
        trainInfo = (TRTrainInfo)args["trainInfo"];
        
        FSprite _bg = new FSprite("white_pixel");
        // Black backdrop at twice the screen size, so it covers the whole screen from the centered
        // origin.
        _bg.width = Futile.screen.width * 2;
        _bg.height = Futile.screen.height * 2;
        _bg.color = Color.black;
        AddChild(_bg);

        FSprite _nameBg = new FSprite("white_pixel");
        AddChild(_nameBg);

        _trainName = new FLabel("silkscreen", trainInfo.name);
        _trainName.color = Color.black;
        _trainName.y = Futile.screen.halfHeight - 10;
        AddChild(_trainName);
        _nameBg.SetPosition(_trainName.GetPosition());
        // A white 130×12 box behind the black name text.
        _nameBg.width  = 130;
        _nameBg.height = 12;

        _cursor = new FLabel("silkscreen", "|");
        _cursor.color = Color.black;
        _cursor.y     = _trainName.y;
        // Cursor starts at the right edge of the centered name.
        _cursor.x     = _trainName.textRect.width / 2;
        AddChild(_cursor);

        var _cursorFadeOut = new Tween(this._cursor, 0.3f, new TweenConfig().floatProp("alpha", 0) );
        var _cursorFadeIn   = new Tween(this._cursor, 0.3f, new TweenConfig().floatProp("alpha", 1) );
        _cursorBlink        = new TweenChain ();
        
        // Fades out and back in over 0.3 s each, then restarts itself on completion, so the cursor
        // blinks without end.
        _cursorBlink
            .append (_cursorFadeOut)
                .append(_cursorFadeIn)
            .setOnCompleteHandler (delegate (AbstractTween tween) {
                _cursorBlink.restart(true);
            })
        .play ();

        TRButton nameBtn = new TRButton("info_button");
        nameBtn.x = (_nameBg.width / 2) + (nameBtn.width / 2) + 3;
        nameBtn.y = _nameBg.y;
        AddChild(nameBtn);
        nameBtn.SignalPress += HandleInfoButton;

        yInfoE = TRYard.getYardInfo(trainInfo.engineInfo.engineID, TRYardType.engine);
        yInfoF = TRYard.getYardInfo(trainInfo.engineInfo.engineID, TRYardType.fuel);

        //Engine Picture
        tinyEngine = new TREngine(trainInfo.engineInfo, false, -1);
        tinyEngine.addImg();
        tinyEngine.scale = 0.25f;
        AddChild(tinyEngine);
        // Shifts the quarter-scale engine right by half its scaled length; a 200-long engine moves
        // 25.
        tinyEngine.x = tinyEngine.engineLength * tinyEngine.scale / 2;
        tinyEngine.y = _trainName.y - 26;

        addEngine = new TRButton("NB_dialog_button");
        addEngine.x = -addEngine.width / 2 - 10;
        addEngine.y = tinyEngine.y - addEngine.height / 2 - 12;
        addEngine.SignalRelease += HandleAddEngine;
        
        // Labels show the current and maximum counts, for example "(1/3)".
        addEngine.AddLabel("silkscreen", "Add Engine (" + trainInfo.engineInfo.numEngines + "/" + trainInfo.engineInfo.maxEngines + ")", Color.white);
        addEngine.label.x -= 2;
        AddChild(addEngine);

        addFuel = new TRButton("NB_dialog_button");
        addFuel.x = addEngine.x;
        // Stacks under the add-engine button with a 3-pixel gap; the swap and shutdown buttons
        // form a matching column on the right.
        addFuel.y = addEngine.y - addFuel.height - 3;
        addFuel.SignalRelease += HandleAddFuel;
        addFuel.AddLabel("silkscreen", "add Fuelcar (" + trainInfo.engineInfo.numFuel + "/" + trainInfo.engineInfo.maxTenders + ")", Color.white);
        addFuel.label.x -= 2;
        AddChild(addFuel);

        
        swapEngine = new TRButton("NB_dialog_button");
        swapEngine.x = swapEngine.width / 2 + 10;
        swapEngine.y = addEngine.y;
        swapEngine.AddLabel("silkscreen", "Swap Engine", Color.white);
        swapEngine.label.x -= 2;
        
        swapEngine.SignalRelease += HandleSwapEngine;
        AddChild(swapEngine);

        shutDown = new TRButton("NB_dialog_button");
        shutDown.x = swapEngine.x;
        shutDown.y = addFuel.y;
        shutDown.AddLabel("silkscreen", "shutdown line", Color.white);
        shutDown.label.x -= 2;
        shutDown.SignalRelease += HandleShutdown;
        AddChild(shutDown);
        
        var changeColor = new FLabel("silkscreen", "change line color");
        changeColor.y = shutDown.y - 24;
        AddChild(changeColor);

        _colorSq = new FSprite("confetti");
        _colorSq.width = _colorSq.height = 16;
        _colorSq.y = changeColor.y - 14;
        // The swatch shows the train's current line color and is updated by the arrow handlers.
        _colorSq.color = trainInfo.trainColor;
        AddChild(_colorSq);
        
        TRButton nColorBtn = new TRButton("train_focus_top_button_right");
        nColorBtn.x = _colorSq.x + 26;
        nColorBtn.y = _colorSq.y - 4;
        nColorBtn.SignalRelease += HandleNextColorBtn;
        AddChild(nColorBtn);
        
        TRButton pColorBtn = new TRButton("train_focus_top_button_left");
        pColorBtn.x = _colorSq.x - 26;
        pColorBtn.y = _colorSq.y - 4;
        pColorBtn.SignalRelease += HandlePrevColorBtn;
        AddChild(pColorBtn);
    }


    private void HandleNextColorBtn(TRButton btn)
    {
        // Steps the train's color forward one place; the previous-color handler passes -1. The
        // swatch is read back from trainInfo, so it matches whatever cycleTrainColor chose.
        this.trainInfo.cycleTrainColor(1);
        _colorSq.color = this.trainInfo.trainColor;
        if (this.SignalReloadTrain != null) 
            this.SignalReloadTrain(true);
    }

    private void HandlePrevColorBtn(TRButton btn)
    {
        this.trainInfo.cycleTrainColor(-1);
        _colorSq.color = this.trainInfo.trainColor;
        if (this.SignalReloadTrain != null) 
            this.SignalReloadTrain(true);
    }

    public void HandleAddEngine (TRButton btn)
    {
        // A missing yard entry or a zero count only shows an apology. Otherwise the yard entry
        // rides on the dialog so HandleAddDlg can tell engine from fuelcar.
        if(yInfoE == null || yInfoE.count == 0)
        {
            TRDialog _dlg = new TRDialog("You do not have any "+trainInfo.engineInfo.name+" Engines in your Yard, sorry!", "ok", false, TRDlgEffect.None);
            TRDialogQueue.addDialog(_dlg);
        }
        else
        {
            TRDialog _dlg = new TRDialog("Add a "+trainInfo.engineInfo.name+" engine from your Yard to this train?", "no,yes", false, TRDlgEffect.None);
            _dlg.data = yInfoE;
            _dlg.SignalSelection += HandleAddDlg;
            TRDialogQueue.addDialog(_dlg);
        }
    }

    public void HandleAddFuel (TRButton btn)
    {
        // Same flow as HandleAddEngine but with the fuelcar yard entry; both routes end in
        // HandleAddDlg.
        if(yInfoF == null || yInfoF.count == 0)
        {
            TRDialog _dlg = new TRDialog("You do not have any "+trainInfo.engineInfo.name+" Fuelcars in your Yard, sorry!", "ok", false, TRDlgEffect.None);
            TRDialogQueue.addDialog(_dlg);
        }
        else
        {
            TRDialog _dlg = new TRDialog("Add a "+trainInfo.engineInfo.name+" fuelcar from your Yard to this train?", "no,yes", false, TRDlgEffect.None);
            _dlg.data = yInfoF;
            _dlg.SignalSelection += HandleAddDlg;
            TRDialogQueue.addDialog(_dlg);
        }
    }
    
    /// <summary>
    /// The picture is rebuilt from engineInfo after the loadout or engine changes, with the same
    /// scale and placement as in the constructor.
    /// </summary>
    private void reloadTinyTrain()
    {
        RemoveChild(tinyEngine);
        tinyEngine = null;

        //Engine Picture
        tinyEngine = new TREngine(trainInfo.engineInfo, false, -1);
        tinyEngine.addImg();
        tinyEngine.scale = 0.25f;
        AddChild(tinyEngine);
        tinyEngine.x = tinyEngine.engineLength * tinyEngine.scale / 2;
        tinyEngine.y = _trainName.y - 26;
    }

    /// <summary>
    /// Index 1 is "yes" in "no,yes". The loadout is a list of part letters: 'E' counts against
    /// maxEngines and 'F' against maxTenders. With loadout E,E,F and maxEngines 3, two engines are
    /// found, so an 'E' is appended and the yard count drops by one. At the limit, a dialog is
    /// shown instead and nothing changes.
    /// </summary>
    public void HandleAddDlg (TRDialog dlg)
    {
        if(dlg.buttonIdx == 1)
        {
            TRYardInfo yInfo = (TRYardInfo) dlg.data;
            int limit = (yInfo.partType == TRYardType.engine) ? trainInfo.engineInfo.maxEngines : trainInfo.engineInfo.maxTenders;
            Predicate<char> match = delegate(char x) {
                return x.Equals((yInfo.partType == TRYardType.engine) ? 'E' : 'F');
            };
            int curAmt = trainInfo.engineInfo.loadout.FindAll(match).Count;
            TRGame.Log("limit: "+limit+", curAmt:"+curAmt);
            if( curAmt < limit)
            {
                yInfo.count --;
                trainInfo.engineInfo.loadout.Add((yInfo.partType == TRYardType.engine) ? 'E' :'F');

                if(yInfo.partType == TRYardType.engine)
                {
                    // Only the label for the part type just added is refreshed.
                    addEngine.label.text = "add Engine (" + trainInfo.engineInfo.numEngines + "/" + trainInfo.engineInfo.maxEngines + ")";
                }
                else
                {
                    addFuel.label.text = "add Fuelcar (" + trainInfo.engineInfo.numFuel + "/" + trainInfo.engineInfo.maxTenders + ")";
                }
                reloadTinyTrain();
                if (this.SignalReloadTrain != null) 
                    this.SignalReloadTrain(true);
            }
            else
            {
                TRDialog _dlg = new TRDialog("You have the maximum number of "+((yInfo.partType == TRYardType.engine) ? "Engines" : "Fuelcars")+" on this train!", "ok", false, TRDlgEffect.None);
                TRDialogQueue.addDialog(_dlg);
            }
        }
    }

    /// <summary>
    /// Runs when the yard picker reports a pick. An engine of the picked type with loadout "E" is
    /// built only to read its maxCars; a train with more cars than that is refused before anything
    /// is charged.
    /// </summary>
    private void HandleSwapEnginePick(TRYardInfo yInfo)
    {
        // make sure train has few enough cars to handle an engine swap
        TREngineInfo eInfo =new TREngineInfo(yInfo.engineID, "E");
        if(trainInfo.carCount() > eInfo.maxCars)
        {
            TRDialogQueue.addDialog(new TRDialog("The engine you've selected can only carry "+eInfo.maxCars+" cars.",
                                                 "continue", false, TRDlgEffect.None));
            return;
        }

        TRGame.Log("Engine Picked!");
        // Coins are deducted here, after the car check; HandleSwapEngineDlg only checked the
        // balance before opening the picker.
        TRPlayer.coins -= swapCost;

        // decriment the yard info
        yInfo.count --;

        // add current engine to the yard:
        TRYard.addItem(trainInfo.engineInfo.engineID, TRYardType.engine, trainInfo.engineInfo.numEngines);
        TRYard.addItem(trainInfo.engineInfo.engineID, TRYardType.fuel, trainInfo.engineInfo.numFuel);

        //Train name modifications
        TREngineInfo newEngine = new TREngineInfo(yInfo.engineID, "E");
        // if this is a named default train than 
        if(trainInfo.name.ToUpper().Equals(trainInfo.engineInfo.name.ToUpper()))
        {
            trainInfo.name = newEngine.name;
            _trainName.text = trainInfo.name;
        }

        TRGame.Log("Swapping from engineID:"+trainInfo.engineInfo.engineID+" to:"+yInfo.engineID);
        trainInfo.engineInfo = newEngine;
        
        reloadTinyTrain();
        
        if (this.SignalReloadTrain != null) 
            this.SignalReloadTrain(true);
        addEngine.label.text = "add Engine (" + trainInfo.engineInfo.numEngines + "/" + trainInfo.engineInfo.maxEngines + ")";
        addFuel.label.text = "add Fuelcar (" + trainInfo.engineInfo.numFuel + "/" + trainInfo.engineInfo.maxTenders + ")";

        // Yard entries are fetched again because the add buttons now refer to the new engine type.
        yInfoE = TRYard.getYardInfo(trainInfo.engineInfo.engineID, TRYardType.engine);
        yInfoF = TRYard.getYardInfo(trainInfo.engineInfo.engineID, TRYardType.fuel);

        TRGame.instance.menuContainer.RemoveChild(_yardPicker);
    }

    private void HandleSwapEngine (TRButton btn)
    {
        TRDialog _dlg = new TRDialog("Swap this "+trainInfo.engineInfo.name+" engine out for another engine type in your yard at a cost of "+swapCost.ToString("n0")+" coins?", 
                                     "no,yes", false, TRDlgEffect.None);
        _dlg.SignalSelection += HandleSwapEngineDlg;
        TRDialogQueue.addDialog(_dlg);
    }

    private void HandleSwapEngineDlg (TRDialog dlg)
    {
        if(dlg.buttonIdx == 1)
        {
            // Too few coins opens a shortfall dialog instead of the picker; with 1,800 coins,
            // 2,500 − 1,800 = 700 more are needed, and its buttons are routed to TRGame.getCoins.
            if (swapCost > TRPlayer.coins)
            {
                int amountNeeded = swapCost - TRPlayer.coins;
                TRDialog _dlg = new TRDialog("You need "+amountNeeded.ToString("n0")+" more coins to swap engines.", 
                                             "Get Coins,OK", false, TRDlgEffect.None);

                _dlg.SignalSelection += TRGame.getCoins;
                TRDialogQueue.addDialog(_dlg);
                return;
            }

            Dictionary<string, object> Args = new Dictionary<string, object>();
            // The picker lists only engines and leaves out the train's current engine type.
            Args["typeFilter"] = TRYardType.engine;
            Args["excludeEngineID"] = trainInfo.engineInfo.engineID;
            _yardPicker = new TRYardList(Args);
            _yardPicker.SignalYardPick += HandleSwapEnginePick;
            TRGame.instance.menuContainer.addMenu(_yardPicker, true);
        }
    }

    private void HandleShutdownDlg (TRDialog dlg)
    {
        if(dlg.buttonIdx == 1)
        {
            // Refuses to remove the last remaining train.
            if(TRPlayer.trains.Count == 1)
            {
                TRDialogQueue.addDialog(new TRDialog("Cannot shutdown railroad, you must have at least one railroad in operation!", 
                                                     "Continue", false, TRDlgEffect.None));
                return;
            }

            foreach(TRTrack track in TRTracks.tracks)
            {
                if(track.ownerID == trainInfo.trainID)
                {
                    // Tracks owned by this train are released by setting their owner to -1.
                    track.ownerID = -1;
                }
            }

            TRYard.addItem(trainInfo.engineInfo.engineID, TRYardType.engine, trainInfo.engineInfo.numEngines);
            TRYard.addItem(trainInfo.engineInfo.engineID, TRYardType.fuel, trainInfo.engineInfo.numFuel);
            // The trip's end city is read before trainInfo is cleared; the station page for that
            // city opens after the game state is refreshed.
            int cityID = trainInfo.trip.endCityID;
            TRPlayer.trains.Remove(trainInfo);
            trainInfo = null;

            TRGame.instance.HandleTrainUpdates();
            var destArgs = new Dictionary<string, object> ();

            destArgs["cityID"] = cityID;
            TRGame.instance.GoToPage(TRPageType.StationPage, destArgs);
            // All open menus, this one included, are removed, and the HUD close button is hidden.
            TRGame.instance.menuContainer.RemoveAllChildren ();
            TRGame.instance.gameHud.hideClose(null);
        }
    }

    private void HandleShutdown (TRButton btn)
    {
        // Button index 1 is "Shutdown"; HandleShutdownDlg does the work.
        TRDialog _dlg = new TRDialog("Are you sure you want to shutdown this railroad? Train cars will be placed in your yard and job cars will be lost!", 
                                     "Cancel,Shutdown", false, TRDlgEffect.None);
        _dlg.SignalSelection += HandleShutdownDlg;
        TRDialogQueue.addDialog(_dlg);
    }

    public override void HandleAddedToStage()
    {
        // HandleUpdate only reads typed input while the menu is on stage; removal unsubscribes it.
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage ();
    }
    
    public override void HandleRemovedFromStage()
    {
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage ();
    }

    public void HandleUpdate ()
    {
        if (_typing)
        {
            // Characters typed this frame are cleaned and upper-cased; backspace deletes one
            // character and Enter saves and stops reading the rest.
            var typed = NBUtils.cleanString(Input.inputString, string.Empty).ToUpper();
            for(int i = 0; i < typed.Length; i++)
            {
                var curChar = typed[i];
                if (curChar == '\b')
                {
                    if (_trainName.text.Length != 0)
                    {
                        _trainName.text = _trainName.text.Substring (0, _trainName.text.Length - 1);
                    }
                }
                else if (curChar == '\n')
                {
                    saveName();
                    TRGame.blockPlaySync = false;
                    break;
                }
                else
                {
                    _trainName.text += curChar;
                }
            }

            if (_touchKeyboard != null)
            {
                // On handheld devices the touch keyboard's own text replaces whatever the loop
                // built, cleaned and upper-cased the same way.
                _trainName.text = NBUtils.cleanString(_touchKeyboard.text, string.Empty).ToUpper();
            }

            // Names are cut to 20 characters; a 23-character entry keeps its first 20.
            int maxTxtLngth = 20;
            if (_trainName.text.Length > maxTxtLngth)
                _trainName.text = _trainName.text.Substring(0, maxTxtLngth);
            // Closing the touch keyboard ends editing the same way Enter does, and re-enables play
            // sync.
            if (_touchKeyboard != null && _touchKeyboard.done)
            {
                _touchKeyboard.active = false;
                _touchKeyboard = null;
                saveName();
                TRGame.blockPlaySync = false;
            }
            // With no text, textRect cannot place the cursor, so it sits at the center.
            if (_trainName.text != string.Empty)
            {
                _cursor.x = _trainName.textRect.width / 2;
            }
            else
            {
                _cursor.x = 0;
            }
        }
    }

    /// <summary>
    /// Ends typing. An empty name brings back the name from before the tap and raises no signal;
    /// any other text becomes the train's name and SignalReloadTrain fires.
    /// </summary>
    private void saveName()
    {
        _typing = false;
        if (_trainName.text == string.Empty)
        {
            _trainName.text = _oldName;
            int margin = 6;
            // Restored text gets a 6-pixel margin before the cursor.
            _cursor.x = _trainName.textRect.width / 2 + margin;
        }
        else
        {
            string _saveName = _trainName.text;
            if (_saveName == _oldName)
                _saveName = _oldName;

            this.trainInfo.name = _saveName;

            if (this.SignalReloadTrain != null) 
                this.SignalReloadTrain(true);
        }
    }
    
    //touch methods
    public override bool HandleSingleTouchBegan(FTouch touch) {
        // Claims every touch so the menu receives the matching ended event.
        return true;
    }
    
    public override void HandleSingleTouchMoved(FTouch touch) {
    }
    
    /// <summary>
    /// Hit-tests the tap in the name's local space. The text rect is scaled by 4 about the centered
    /// label's origin, so 40×8 text gives a 160×32 target.
    /// </summary>
    public override void HandleSingleTouchEnded(FTouch touch) {
        //On 'Train Name' tap
        Vector2 _touchPos = _trainName.GlobalToLocal(touch.position);
        int padding = 4;
        TRGame.Log("textRect:"+_trainName.textRect);
        Rect tRect = _trainName.textRect.CloneAndMultiply(padding);
        TRGame.Log("tRect:"+tRect);
        if (tRect.Contains(_touchPos))
        {
            // The current name is kept so an empty result can be undone. The label is cleared for
            // fresh input, and play sync is blocked until saveName runs.
            _oldName = _trainName.text;
            _trainName.text = string.Empty;
            _cursor.x = 0;
            if (SystemInfo.deviceType == DeviceType.Handheld)
            {
                // A touch keyboard is opened only on handheld devices; elsewhere input comes from
                // Input.inputString.
                _touchKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.ASCIICapable, false);
            }
            
            _typing = true;
            TRGame.blockPlaySync = true;
            return;
        }
    }
    
    public override void HandleSingleTouchCanceled(FTouch touch) {
        
    }

    public void HandleInfoButton (TRButton btn)
    {
        // Does nothing while a tutorial is running.
        if(TRTutorial._currentTutorial != null)
        {
            return;
        }
        
        // Lists the train's name, speed, car capacity, fuel capacity and maximum engines and
        // fuelcars.
        TRDialog _dlg = new TRDialog(trainInfo.name + "\n\nSpeed: "+ trainInfo.trainSpeedMPH() +
                                     "\nCapacity: "+trainInfo.maxCars()+" cars\nFuel: "+trainInfo.engineInfo.fuelCapacity+
                                     "\nMax engines: "+trainInfo.engineInfo.maxEngines+"\nMax fuelcars: "+trainInfo.engineInfo.maxTenders, "Continue", false, TRDlgEffect.None);
        TRDialogQueue.addDialog(_dlg);
    }
}

/*
 * Runs the screen for a train in transit: it builds a scrolling scene for the current trip leg,
 * animates it each frame, and handles touches and the paid boost. The constructor reads the train
 * info from the args and lays out the layered background, the train, a collectible flying coin,
 * the flybys and the bottom HUD, then may show a tutorial hint. HandleUpdate runs only while the
 * page is on stage: it scrolls the layers at the train's speed, recycles the coin and flybys,
 * eases the train back after a drag, and hands off to TRGame.viewTrain when a leg or the trip
 * ends. The touch handlers share the drag fields with HandleUpdate, which keeps easing the train
 * after release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TRTrainPage : TRPage, FSingleTouchableInterface {

    FSprite _tracks;

    FRepeatSprite _bg;

    FRepeatSprite _midground;

    TRTrain _train;

    TRTrack _track;

    TRTrainInfo _trainInfo;

    TRTripLeg _currentLeg;

    TRScenery _scenery;

    int _facing;

	float _dragVel;

	float _dragLength;

	Vector2 _dragStart;

	bool _isDragging;

	float _dragThreshold;

	float _nextClick;

	float _nextClack;

    FSliceSprite _progressBar;

    float _progressWidth;

    FLabel _timeLeft;

	List<FSprite> flybys = new List<FSprite>();

	System.Random _rand = new System.Random();

    bool _trainArrive;

    float _flybySpeed;

	FSprite _flyCoin;


    public TRTrainPage(Dictionary<string, object> args) : base(args) {

        _trainInfo = (TRTrainInfo)args["trainInfo"];

        _flybySpeed = _trainInfo.trainSpeed;

        // Clamps the speed to a minimum of 0.05 so every scroll speed derived from it stays above
        // zero.
        if (_flybySpeed < 0.05f) _flybySpeed = 0.05f;

        // train

        _train = new TRTrain(_trainInfo);

        // track

        _currentLeg = _trainInfo.trip.currentLeg();

        _track = TRTracks.trackWithID(_currentLeg.trackID);

        // _facing is only ever compared with zero or multiplied in: positive means motion to the
        // right, and a negative value mirrors the train and flips every scroll direction.
        _facing = _track.facing(_currentLeg.startCityID);

        _scenery = TRSceneries.instance().sceneryWithID(_track.sceneryID);

        // BACKGROUND

        bool flybysOnTracks = _scenery.sceneryID == 11;

        // Asset names use the scenery ID padded to two digits, so ID 5 gives "05_tracks".
        _tracks = new FSprite(_scenery.sceneryID.ToString("00") + "_tracks");

        _tracks.anchorY = 0;

        _tracks.scaleX = Futile.screen.width/_tracks.width;

        _tracks.scaleY = 0.5f;

        // Puts the track strip just above the game HUD's bottom area; the train, the midground and
        // the flybys are all placed relative to it.
        _tracks.y = -Futile.screen.halfHeight + 28 + TRGame.instance.gameHud.bottomHeight - 2;

        Futile.atlasManager.LoadImage("Images/" + _scenery.sceneryID.ToString("00") + "_background");

		_bg = new FRepeatSprite("Images/" + _scenery.sceneryID.ToString("00") + "_background", 256, 256);

		// Scales the background so that 160 texture pixels fill the screen height; the width is
		// divided by that scale so the scaled sprite still covers the screen. With a height of 320
		// the scale is 2, so a 480 wide screen needs a width of 240.
		_bg.scale = Futile.screen.height/160;

		_bg.width = Futile.screen.width / _bg.scale;

		_bg.anchorY = 0;

		_bg.y = -Futile.screen.halfHeight;

		AddChild(_bg);

        Futile.atlasManager.LoadImage("Images/" + _scenery.sceneryID.ToString("00") + "_strip");

        _midground = new FRepeatSprite("Images/" + _scenery.sceneryID.ToString("00") + "_strip", 1024, 128);

        _midground.anchorY = 0;

        // The midground overlaps the top of the tracks by 2 units so no gap shows between them.
        _midground.y = _tracks.y + _tracks.height - 2;

		AddChild(_midground);

		// Order of AddChild sets the draw order: background, then midground, then tracks, then the
		// train and coin drawn on top.
		AddChild(_tracks);

        // TRAIN

        _train.scale = 0.5f;

        // Multiplying by _facing mirrors the train horizontally; with a facing of -1 scaleX
        // becomes -0.5.
        _train.scaleX = _train.scale * _facing;

		// The train starts 32 units in from the screen edge it is heading toward.
		_train.x = _facing > 0 ? Futile.screen.halfWidth - 32 : -Futile.screen.halfWidth + 32;

		_train.y = _tracks.y + _tracks.height;

		AddChild(_train);

        _train.engine.preloadSmoke(_trainInfo.trainSpeed * 3.0f);

        _flyCoin = new FSprite("coin");

        _flyCoin.scale = 1.25f;

        // Starts the coin 200 units past the edge on the facing side. With a half width of 240 and
        // a facing of 1, x is 440, and HandleUpdate then moves it across the screen.
        _flyCoin.x = -(-Futile.screen.halfWidth - 200) * _facing;

        AddChild(_flyCoin);

        // FLYBYS

        for (int i = 0; i < _scenery.flybyCount; i ++) {

			FSprite flyby = new FSprite(_scenery.sceneryID.ToString("00") + "_flyby_" + i);

            flyby.anchorY = 0;

            flyby.y = -Futile.screen.halfHeight + TRGame.instance.gameHud.bottomHeight;

			// Starts each flyby off screen to the right, a random distance of up to flybyFreq × 4
			// screen widths away, so the flybys arrive spread out.
			flyby.x = Futile.screen.width + (float)_rand.NextDouble() * _scenery.flybyFreq * 4 * Futile.screen.width;

            if (_facing < 0) {
                flyby.x += -1;
            }

			flybys.Add(flyby);

            // For scenery 11 the flybys sit at train height and go in at child index 1, just above
            // the background and behind the midground, tracks and train.
            if (flybysOnTracks) {
                flyby.y = _train.y;
                AddChildAtIndex(flyby, 1);
            }
            else {
                AddChild(flyby);
            }

        }

        FSliceSprite bottomBar = new FSliceSprite("station_focus_bottom_bg", Futile.screen.width, 28, 0, 3, 0, 3);

        bottomBar.anchorY = 0;

		bottomBar.y = -Futile.screen.halfHeight + 13;

		AddChild(bottomBar);

        FSprite cityDot = new FSprite("citydot");

		cityDot.y = bottomBar.y + bottomBar.height - 10.5f;

		cityDot.x = -Futile.screen.halfWidth + cityDot.width + 1;

		AddChild(cityDot);

        FLabel label = new FLabel("silkscreen", TRCities.cityWithID(_trainInfo.trainInCity()).name);

		label.color = Color.white;

		label.CreateTextQuads();

		label.anchorX = 0;

		label.y = cityDot.y;

		label.x = cityDot.x + cityDot.width / 3;

		AddChild(label);

        // This first text uses a comma, but _nextClick starts at 0, so the first HandleUpdate
        // replaces it with the " @ " format.
        _timeLeft = new FLabel("silkscreen", NBUtils.secondsToString((int)_trainInfo.trip.secondsLeft()) + ", " + _trainInfo.trainSpeedMPH());

		_timeLeft.color = Color.green;

		_timeLeft.CreateTextQuads();

		_timeLeft.anchorX = 0;

        _timeLeft.y = bottomBar.y + 7;

		_timeLeft.x = -Futile.screen.halfWidth + 3;

		AddChild(_timeLeft);

		TRButton b = new TRButton("train_boost");

		b.y = cityDot.y - 2.5f;

		b.x = -Futile.screen.halfWidth / 4 + 31;

        b.SignalRelease += HandleBoostButton;

		AddChild(b);

        TRTrainSwitcher s = new TRTrainSwitcher(_trainInfo == null ? -1 : _trainInfo.trainID);

        s.y = Futile.screen.halfHeight;

        AddChild(s);
        
        // progress bar

        _progressWidth = 60;

        _progressBar = new FSliceSprite("progbar_slice", _trainInfo.trip.percentTraveled() * _progressWidth, 6, 1, 1, 1, 1);

        _progressBar.anchorX = 0;

        _progressBar.x = -Futile.screen.halfWidth / 4;

        _progressBar.y = bottomBar.y + 7;

        FSliceSprite progBg = new FSliceSprite("progbar_bg", _progressWidth + 2, 8, 0, 2, 0, 2);

        progBg.SetAnchor(_progressBar.anchorX, _progressBar.anchorY);

        progBg.SetPosition(_progressBar.x - 1, _progressBar.y);

		AddChild(progBg);

        AddChild(_progressBar);

        // Shows at most one tutorial hint, for the first unfinished stage among Step7, Step13, and
        // the Step40 to Step42 stage. In the first two cases the previous step is closed if it is
        // current, and the hint points at the switcher's right button or at the boost button.
        if (!TRTutorial.ItemComplete(TRTutorialStep.Step7)) {

            if (TRTutorial.CurrentStep() == TRTutorialStep.Step6)
                TRTutorial.Complete(TRTutorialStep.Step6);

            TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step7, s.rightBtn.sprite.GlobalRect()));

        }
        else if (!TRTutorial.ItemComplete(TRTutorialStep.Step13)) {

            if (TRTutorial.CurrentStep() == TRTutorialStep.Step12)
                TRTutorial.Complete(TRTutorialStep.Step12);

            TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step13, b.sprite.GlobalRect()));

        }
        else if (TRTutorial.ItemComplete(TRTutorialStep.Step40) && !TRTutorial.ItemComplete(TRTutorialStep.Step42)) {

            TRTutorial.Complete(TRTutorialStep.Step41);

            TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step42, new Rect(0, 0, 0, 0)));

            // After the Step42 hint is queued, every tutorial step is marked complete.
            TRTutorial.CompleteAll();

        }
        
        // play wheel / track sound all the time
        NBSoundManager.PlayLoop("trainroll");

    }

    /// <summary>
    /// Frame handler, subscribed in HandleAddedToStage. Every movement is multiplied by
    /// Time.deltaTime × 60, so the amounts are per frame at 60 fps and stay the same at other frame
    /// rates.
    /// </summary>
    protected void HandleUpdate() {

        foreach (FSprite flyby in flybys) {

			// A flyby that has passed a full screen width beyond the far edge is sent back out to
			// a random distance on the side it enters from.
			if (_facing > 0 && flyby.x < -(Futile.screen.width + flyby.width)) {

				flyby.x = Futile.screen.width + (float)_rand.NextDouble() * _scenery.flybyFreq * 4 * Futile.screen.width;

			}

			if (_facing < 0 && flyby.x > Futile.screen.width + flyby.width) {

				flyby.x = -Futile.screen.width - (float)_rand.NextDouble() * _scenery.flybyFreq * 4 * Futile.screen.width;

			}

            if (_scenery.sceneryID == 11) {
                flyby.x -= _scenery.midgroundScroll * _flybySpeed * _facing * 2 * Time.deltaTime * 60;
            }
            else {
                flyby.x -= _scenery.flybyScroll * _flybySpeed * _facing * 10 * Time.deltaTime * 60;
            }

        }

        // Taking the value modulo the texture width keeps the midground scroll offset bounded.
        _midground.scrollX = (_midground.scrollX + (_scenery.midgroundScroll * _flybySpeed * _facing * 2 * Time.deltaTime * 60)) % _midground.textureRect.width;

        _bg.scrollX += (_scenery.bgScroll * _flybySpeed * _facing / 2 * Time.deltaTime * 60);

        _flyCoin.x -= 15 * _flybySpeed * _facing * Time.deltaTime * 60;

        _flyCoin.y = _train.y + 50;

        // The crate bobs up and down by shifting its anchor, while coins and bux spin by following
        // a sine wave on scaleX.
        if (_flyCoin.element.name.Equals("cratefly")) {
            _flyCoin.anchorY = (_flyCoin.scaleY * Mathf.Sin(_flyCoin.x / 60) * -0.25f) + 0.5f;
        }
        else {
            _flyCoin.scaleX = _flyCoin.scaleY * Mathf.Sin(_flyCoin.x / 15f);
        }

        // Once the coin is 200 units past either edge, it is reset to a plain visible coin on the
        // entry side and then rolled: a 1 in 10 chance of a big coin (scaleY 2), otherwise 1 in 20
        // of a bux, otherwise 1 in 100 of a crate.
        if (Mathf.Abs(_flyCoin.x) > Futile.screen.halfWidth + 200) {
            
            _flyCoin.x = -(-Futile.screen.halfWidth - 200) * _facing;

            _flyCoin.element = Futile.atlasManager.GetElementWithName("coin");

            _flyCoin.scaleY = 1.25f;

            _flyCoin.isVisible = true;

            _flyCoin.anchorY = 0.5f;

            if (UnityEngine.Random.Range(0, 10) == 0) {
                _flyCoin.scaleY = 2;
            }
            else if (UnityEngine.Random.Range(0, 20) == 0) {
                _flyCoin.element = Futile.atlasManager.GetElementWithName("bux_single");
            }
            else if (UnityEngine.Random.Range(0, 100) == 0) {
                _flyCoin.scaleY = _flyCoin.scaleX = 0.5f;
                _flyCoin.element = Futile.atlasManager.GetElementWithName("cratefly");
            }

        }

        _train.engine.updateSmoke(_trainInfo.trainSpeed * 3, 0.5f);

        float minSpace = 32;

        // allow for a little bit of shifting so it doesn't look stiff

        if (!_isDragging && _dragVel != 0) {

            if (_facing > 0) {

                float x = _train.x;

                float left = x - _train.trainLength * 0.5f;

                // The first branch applies when half the train's length is under the full screen
                // width, and the else branch covers longer trains. For long trains, minSpace keeps
                // at least 32 units of train past each screen edge.
                if (_train.trainLength * 0.5f < Futile.screen.width) {

                    // train is beyond the right bound
                    if (x > Futile.screen.halfWidth) {

                        _train.x += (Futile.screen.halfWidth - _train.x) / 8;

                    }

                    // train is beyond the left bound
                    else if (left < -Futile.screen.halfWidth) {

                        _train.x += (-Futile.screen.halfWidth + _train.trainLength * 0.5f - _train.x) / 8;

                    }

                }

                // train is longer than the screen

                else {

					if (left > -Futile.screen.halfWidth + minSpace) {

						_train.x += (-Futile.screen.halfWidth + minSpace + _train.trainLength * 0.5f - _train.x) / 8;

					}

					else if (x < Futile.screen.halfWidth - minSpace) {

						_train.x += (Futile.screen.halfWidth - minSpace - _train.x) / 8;

					}


                }

            }

            else {

                float x = _train.x;

                float right = x + _train.trainLength * 0.5f;

                if (_train.trainLength * 0.5f < Futile.screen.width) {

                    // train is beyond the left bound

                    if (x < -Futile.screen.halfWidth) {

                        _train.x += (-Futile.screen.halfWidth - _train.x) / 8;

                    }

                    // train is beyond the right bound

                    else if (right > Futile.screen.halfWidth) {

                        _train.x += (Futile.screen.halfWidth - _train.trainLength * 0.5f - _train.x) / 8;

                    }

                }

                // train is longer than the screen

                else {

                    if (x > -Futile.screen.halfWidth + minSpace) {

                        _train.x += (-Futile.screen.halfWidth + minSpace  - _train.x) / 8;

                    }

                    else if (right < Futile.screen.halfWidth - minSpace) {

                        _train.x += (Futile.screen.halfWidth - minSpace - _train.trainLength * 0.5f - _train.x) / 8;

                    }

                }

            }

            // Drag velocity decays by 1/8 per frame and is snapped to zero below 0.001, which also
            // ends the easing above.
            _dragVel += (0 - _dragVel) / 8;

            _train.x += _dragVel;

            if (Math.Abs(_dragVel) < 0.001f) {

                _dragVel = 0;

            }

        }

        // update time left

        if (Time.time >= _nextClick) {

            _timeLeft.text = NBUtils.secondsToString((int)_trainInfo.trip.secondsLeft()) + " @ " + _trainInfo.trainSpeedMPH();

            _nextClick = Time.time + 1;

        }

        // progress bar

        _progressBar.width = _trainInfo.trip.percentTraveled() * _progressWidth;

        // While any tutorial step is active, arrival checks are skipped and the trip cannot
        // complete on this page.
        if (TRTutorial.CurrentStep() != TRTutorialStep.Step0) return;

        _trainInfo.trip.checkComplete();

        // _trainArrive makes the final arrival run only once; the boost path sets it too.
        if (!_trainArrive && _trainInfo.trip.complete) {

            // arrived at final destination!

            _trainArrive = true;

            NBSoundManager.PlaySound("arrival");

            _trainInfo.trainArrive(_trainInfo.trip.endCityID);

            TRGame.viewTrain(_trainInfo);

        }
        // not complete, check to see if it has completed this leg
		else if (_currentLeg.distanceComplete <= _trainInfo.trip.distanceTraveled() && !_currentLeg.legOffload) {

            _trainInfo.trainArrive(_currentLeg.endCityID);

            TRGame.viewTrain(_trainInfo);

		}

    }

    /// <summary>
    /// Subscribing here and unsubscribing on removal ties frame updates and touch input to the
    /// page's time on stage.
    /// </summary>
    public override void HandleAddedToStage() {

        Futile.instance.SignalUpdate += HandleUpdate;
        Futile.touchManager.AddSingleTouchTarget(this);

        base.HandleAddedToStage();

    }

    public override void HandleRemovedFromStage() {

        Futile.instance.SignalUpdate -= HandleUpdate;
        Futile.touchManager.RemoveSingleTouchTarget(this);

        base.HandleRemovedFromStage();

    }

    /// <summary>
    /// Always returns true, so this page claims every touch. A tap on the visible coin collects it;
    /// otherwise a drag starts only if the touch falls within the train's vertical band, from
    /// _train.y to _train.y + 64 × scaleY (32 units at a scale of 0.5).
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch) {

        _dragVel = 0;

		_dragLength = 0;

        _dragStart = touch.position;

        TRGame.Log("touch.y:" + touch.position.y);

        TRGame.Log("trainTop:" + (_train.y + 64 * _train.scaleY));

        // Restores the coin's full width before the hit test, since the spin can shrink scaleX
        // toward zero.
        _flyCoin.scaleX = _flyCoin.scaleY;

        if (_flyCoin.isVisible && _flyCoin.GetTextureRectRelativeToContainer().CloneWithExpansion(8).Contains(touch.position)) {

            _flyCoin.isVisible = false;

            if (_flyCoin.element.name.Equals("bux_single")) {

                TRPlayer.bux++;

                NBSoundManager.PlaySound("bux");

            }
            else if (_flyCoin.element.name.Equals("cratefly")) {

                TRCrates.addCrate(1, 1);

                NBSoundManager.PlaySound("confetti");

            }

            else {

                // Only the big coin has a scaleY other than 1.25, so it pays 10 coins and a normal
                // coin pays 1.
                TRPlayer.coins += _flyCoin.scaleY == 1.25f ? 1 : 10;

                NBSoundManager.PlaySound("coins");

            }

        }

        else if (touch.position.y > _train.y && touch.position.y < _train.y + 64 * _train.scaleY) {
            _isDragging = true;
        }

		return true;

    }

    public void HandleSingleTouchMoved(FTouch touch) {

        if (_isDragging) {

            // dX is the movement since the last move event. If it has the same sign as the
            // velocity, the velocity moves halfway toward it (4 and 10 give 7); otherwise,
            // including when the velocity is zero, it is replaced by dX.
            float dX = touch.position.x - _dragStart.x;

            if (Math.Sign(dX) == Math.Sign(_dragVel)) {

                _dragVel += (dX - _dragVel) / 2;

            }

            else {

                _dragVel = dX;

            }

            _dragLength += Math.Abs(_dragVel);

            // Math.Ceiling rounds toward positive infinity, so 7.2 moves 8 and -3.5 moves -3.
            _train.x += (float)Math.Ceiling(_dragVel);

            _dragStart = touch.position;
        }
    }

    public void HandleSingleTouchEnded(FTouch touch) {

        // A drag that moved less than 5 units in total counts as a tap on the train and toggles
        // the info on every car.
        if (_isDragging && _dragLength < 5) {

			foreach (TRCar car in _train.cars) {

				car.toggleInfo();

			}

            // showingInfo ends up with the last car's state, and stays false if the train has no
            // cars; the horn plays only when info was just turned on.
            bool showingInfo = false;
            foreach (TRCar car in _train.cars) {
                showingInfo = car.showingInfo;
            }

            if (showingInfo) {

                NBSoundManager.PlaySound("horn_" + _trainInfo.engineInfo.chugSound);

            }

		}

        _isDragging = false;

    }

    public void HandleSingleTouchCanceled(FTouch touch) {

        _isDragging = false;

    }

    public void HandleBoostButton(TRButton btn) {

        // Cost is one bux per whole minute left, with a minimum of 1: 150 seconds costs 2, and 30
        // seconds costs 1.
        int bux = (int)_trainInfo.trip.secondsLeft() / 60;

        if (bux < 1) bux = 1;

        TRDialog dlg = new TRDialog("Boost this train to its destination at a cost of " + bux + " bux?", "NO,YES");

        if (!TRTutorial.ItemComplete(TRTutorialStep.Step14)) {

            if (TRTutorial.CurrentStep() == TRTutorialStep.Step13)
                TRTutorial.Complete(TRTutorialStep.Step13);

            TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step14, dlg.ButtonWithIndex(1).sprite.GlobalRect()));

        }

        dlg.SignalSelection += HandleBoostDialog;

		TRDialogQueue.addDialog(dlg);

    }

    public void HandleBoostDialog(TRDialog dlg) {

        if (dlg.buttonIdx == 1) { // YES

            // The cost is worked out again here because time has passed while the dialog was open.
            int bux = (int)_trainInfo.trip.secondsLeft() / 60;

            if (bux < 1) bux = 1;

            if (bux > TRPlayer.bux) {

                TRDialog failDlg = new TRDialog("You do not have enough bux to boost this trip?", "OK");

                TRDialogQueue.addDialog(failDlg);

            }

            else {

                // Set before boosting so that HandleUpdate does not also run the arrival path for
                // this trip.
                _trainArrive = true;

                TRPlayer.bux -= bux;

                _trainInfo.trip.boostTrip();

                _trainInfo.lastArrive = DateTime.Now;

                TRGame.instance.HandleTrainUpdates();

                TRGame.viewTrain(_trainInfo);

            }

        }

    }

}

/*
 * Builds and runs the interactive world map page. The constructor reads an argument dictionary,
 * layers the background, track, city and train containers inside one scrollable map container, and
 * picks a mode: trip planning for a departing train, placing a new train, a mini map, or plain
 * browsing. Touch handlers drag the map with momentum. A short tap is routed by mode to city,
 * train or track actions that open dialogs, and the dialog callbacks then change coins or bux
 * along with track, city and trip state. While the page is on stage, HandleUpdate moves train
 * sprites along their current legs each frame, and scrollTo and snapToEdge keep the view clamped
 * to the background edges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TRMapPage : TRPage, FSingleTouchableInterface
{
	/// <summary>
	/// Raised only from the track-claim callback, after a purchase in depart mode has added a leg,
	/// so listeners can refresh their view of the planned trip.
	/// </summary>
	public event Action SignalMapChanged;

	/// <summary>
	/// Root of everything that scrolls and zooms. Its scale is the current zoom, and its position
	/// is the negative of the map point shown at screen centre times that scale.
	/// </summary>
	FContainer _mapContain;
	FContainer _trackContain;
	FContainer _cityContain;
	FContainer _trainContain;
	/// <summary>
	/// Created only in depart mode when not in mini mode; holds the bottom bar, the depart button
	/// and the status label.
	/// </summary>
	FContainer _departHudContain;

	FSprite _mapBG;
	/// <summary>
	/// Sum of absolute x and y movement since the touch began; a total under 5 at touch end is
	/// treated as a tap rather than a drag.
	/// </summary>
	float _dragLength;
	/// <summary>
	/// Last touch position seen. It is updated on every move, so each delta is the step since the
	/// previous move, not since the touch began.
	/// </summary>
	Vector2 _dragStart;
	/// <summary>
	/// Latest per-move drag delta. After release it is reused as momentum in HandleUpdate and
	/// decays each frame.
	/// </summary>
	Vector2 _dragVel;
	bool _isDragging;

	/// <summary>
	/// Trains drawn from the player's list, excluding the departing train; HandleUpdate repositions
	/// each of them every frame.
	/// </summary>
	List<TRTrainMap> mapTrains;
	/// <summary>
	/// Cities that have a dot on this map; only these are hit-tested for taps and searched by
	/// cityDotForCityID.
	/// </summary>
	List<TRCity> mapCities;
	List<TRTrackLine> mapTracks;

	TRButton _zoomBtn;
	TRButton _undoBtn;
	/// <summary>
	/// Mirrors the map scale set through scaleMap. HandleZoomMap compares it to _zoomScales by
	/// exact equality, so any value other than the first two entries makes the next press return to
	/// the smallest scale.
	/// </summary>
	float _currentZoom;
	/// <summary>
	/// Bottom hud height less one. snapToEdge adds it to the upper y limit, so at that limit the
	/// map's bottom edge sits this far above the screen bottom, clear of the hud bar.
	/// </summary>
	float _hudOffset;

	/// <summary>
	/// Set only when the arguments hold "trainInfo". It enables trip-planning taps, the pulsing
	/// train sprite, the undo button and the depart hud.
	/// </summary>
	bool _departMode;
	TRTrainInfo _departTrain;

	TRTrainInfo _focusTrain;
	TRCity _focusCity;
	TRTrainInfo _placeTrain;

	/// <summary>
	/// Sprite of the departing train. It is kept out of mapTrains so HandleUpdate does not move it;
	/// instead it is placed on the planned trip's end city.
	/// </summary>
	TRTrainMap _departTrainMap;
	/// <summary>
	/// Trip being planned. It starts with no legs at the city where the train's current trip ends,
	/// and it replaces the train's trip only in HandleDepart.
	/// </summary>
	public TRTrip _departTrip;

	FLabel _statusLbl;
	
	/// <summary>
	/// True whenever the key "miniMode" is present, whatever its value. It selects a separate saved
	/// zoom key, skips the depart hud and disables browsing taps.
	/// </summary>
	bool _miniMode;

	/// <summary>
	/// Width used for horizontal clamping and for placing the top buttons; taken from "mapWidth"
	/// when given, otherwise the full screen width.
	/// </summary>
	float _screenWidth;
	float _halfScreenWidth;

	public TRMapPage (Dictionary<string, object> args) : base(args)
	{
		_mapContain = new FContainer ();
		_trackContain = new FContainer ();
		_cityContain = new FContainer ();
		_trainContain = new FContainer ();
		
		mapTrains = new List<TRTrainMap>();
		mapCities = new List<TRCity>();
		mapTracks = new List<TRTrackLine>();
		_miniMode = args.ContainsKey("miniMode");

		if(args.ContainsKey("jobsList")){
			_jobsList = (TRJobsMapList)args["jobsList"];
		}

		if(args.ContainsKey("yOffset")){
			// The value must be a boxed float; unboxing a boxed int or double here throws an
			// InvalidCastException.
			yOffset = (float)args["yOffset"];
		}

		if(args.ContainsKey("mapWidth")){
			_screenWidth = (float)args["mapWidth"];
		}else{
			_screenWidth = Futile.screen.width;
		}
		_halfScreenWidth = _screenWidth/2;

		if (args != null)
		{
			if (args.ContainsKey("focusTrain"))
			{
				_focusTrain = (TRTrainInfo)args["focusTrain"];
			}	

			if (args.ContainsKey("focusCity"))
			{
				_focusCity = (TRCity)args["focusCity"];
			}
		}
		
		if (args != null)
		{
			if (args.ContainsKey("trainInfo"))
			{
				// Both ends of the new trip are the end city of the train's current trip, so
				// planning starts where the train stands with zero legs. It is flagged complete
				// until HandleDepart clears that flag.
				_departMode = true;
				_departTrain = (TRTrainInfo)args["trainInfo"];
				_departTrip = new TRTrip();
				_departTrip.trainID = _departTrain.trainID;
				_departTrip.startCityID = _departTrain.trip.endCityID;
				_departTrip.endCityID = _departTrain.trip.endCityID;
				_departTrip.complete = true;
				_departTrip.startTime = DateTime.Now;
				
				// The departing train is skipped in the train loop below, so this focus does not
				// scroll there; it does keep the focus-city scroll from running, and the depart
				// block scrolls to the sprite instead.
				_focusTrain = _departTrain;
			}

			if (args.ContainsKey("placeTrain"))
			{
				_placeTrain = (TRTrainInfo)args["placeTrain"];
				TRGame.Log("Placing train id: " + _placeTrain.trainID);
			}
		}

		_hudOffset = TRGame.instance.gameHud.bottomHeight-1;

		// The background is added first so the track, city and train containers added after it
		// draw on top, in that order.
		Futile.atlasManager.LoadImage("Images/mapbig");
		_mapBG = new FSprite("Images/mapbig");
		_mapContain.AddChild (_mapBG);

		_mapContain.AddChild (_trackContain);
		_mapContain.AddChild (_cityContain);
		_mapContain.AddChild (_trainContain);

		// Each track first refreshes its shouldShow flag. Its pieces then get images matching its
		// unlocked state and health, and one TRTrackLine per track is kept in mapTracks.
		foreach(TRTrack track in TRTracks.tracks){
			track.updateShouldShow();
			foreach(TRTrackPiece tp in track.pieces){
				tp.addImg(track.unlocked,track.Health);
				_trackContain.AddChild(tp);
			}
			TRTrackLine line = new TRTrackLine(track);
			mapTracks.Add(line);
			_trackContain.AddChild(line);

		}

		// Zoom is restored from a per-mode saved value, or defaults to the middle scale of 1. It
		// must be set before any scrollTo, because scrollTo multiplies by the current scale.
		if(PlayerPrefs.HasKey((_miniMode)?"miniZoomLvl":"fullZoomLvl")){
			scaleMap(PlayerPrefs.GetFloat((_miniMode)?"miniZoomLvl":"fullZoomLvl",1.0f));
		}else{
			scaleMap(_zoomScales[1]);
		}

		// Only cities flagged to show get a dot and join mapCities. The focus city is scrolled to
		// only when no focus train was given.
		foreach(TRCity thisCity in TRCities.cities){
			thisCity.updateShouldShow();
			if(thisCity.shouldShow){
				mapCities.Add(thisCity);

				thisCity.cityDot.addImg(thisCity);
				thisCity.cityDot.addLbl(thisCity);
				thisCity.cityDot.updateCity(thisCity);
				_cityContain.AddChild(thisCity.cityDot);

				if((_focusTrain == null) && (_focusCity == thisCity)){
					TRGame.Log("SCROLLING TO FOCUS CITY!");
					scrollTo(thisCity.cityDot.position);
				}
			}
		}
		// Redraws the city whose ID TREvents holds, once every dot has been set up.
		TRCities.cityWithID(TREvents.eventCityId).Redraw();


		// Add Trains
		if(_departMode){
			// Starts the pulse on cities that are destinations of the departing train's on-board
			// jobs.
			updateWithJobs(_departTrain.jobs);
		}

		foreach (TRTrainInfo train in TRPlayer.trains) {
			if(train != _departTrain){
				TRTrainMap trainMap = new TRTrainMap(train);
				trainMap.addImg();

				// The train is placed along its current leg's track at its distance on that leg.
				TRTrack useTrack = TRTracks.trackWithID(trainMap.trainInfo.trip.currentLeg().trackID);
				Vector2 trainPos = useTrack.positionTrain(trainMap.trainInfo.trip.currentLeg().startCityID,trainMap.trainInfo.trip.distanceOnLeg());


				// Each leg of a trip still under way has its track line redrawn with this train
				// sprite.
				if(!train.trip.complete){
					foreach(TRTripLeg leg in train.trip.legs){
						TRTracks.trackWithID(leg.trackID).mapLine.redrawTrack(trainMap);
					}
				}

				trainMap.x = trainPos.x;
				trainMap.y = trainPos.y;

				// Refreshes the complete flag before it is read just below.
				train.trip.checkComplete();
				if(train.trip.complete){
					// A finished trip is posed at the end of its last leg, using the full leg
					// distance. Unfinished trips get their rotation every frame from HandleUpdate.
					trainMap.rotation = useTrack.rotationTrain(train.trip.legs.GetLastObject<TRTripLeg>().startCityID,train.trip.legs.GetLastObject<TRTripLeg>().distance);
				}

				_trainContain.AddChild(trainMap);
				mapTrains.Add(trainMap);

				if(train == _focusTrain){
					TRGame.Log("scrolling to: "+trainMap.GetPosition());
					scrollTo(trainMap.GetPosition());
				}
			}
		}
		
		if(_departMode){
			_departTrainMap = new TRTrainMap(_departTrain);
			_departTrainMap.addImg();
			// Two half-second tweens alternate the sprite scale between 1.5 and 1. The chain is
			// set to -1 iterations with ping-pong looping, and HandleRemovedFromStage completes
			// and destroys it.
			var effect1 = new Tween(_departTrainMap, 0.5f, new TweenConfig().floatProp("scale", 1.5f, false), null);
			var effect2 = new Tween(_departTrainMap, 0.5f, new TweenConfig().floatProp("scale", 1f, false), null);
			
			_tweenChain = new TweenChain();
			_tweenChain.setIterations(-1,LoopType.PingPong);
			_tweenChain.append(effect1).append(effect2);
			_tweenChain.play();

			// The sprite sits on the planned trip's start city, and its rotation comes from the
			// last leg of the train's previous trip.
			Vector2 cityPosition = TRCities.cityWithID(_departTrip.startCityID).cityDot.position;

			_departTrainMap.x = cityPosition.x;
			_departTrainMap.y = cityPosition.y;
			TRTrack useTrack = TRTracks.trackWithID(_departTrain.trip.currentLeg().trackID);
			_departTrainMap.rotation = useTrack.rotationTrain(_departTrain.trip.legs.GetLastObject<TRTripLeg>().startCityID,_departTrain.trip.legs.GetLastObject<TRTripLeg>().distance);
			_trainContain.AddChild(_departTrainMap);
			
			TRGame.Log("scrolling to: "+_departTrainMap.GetPosition());
			scrollTo(_departTrainMap.GetPosition());
		}
		
	AddChild(_mapContain);
		
		if (_departMode && !_miniMode)
		{
			TRGame.Log("departing");
			_departHudContain = new FContainer();
			
			// Full-screen-width bar, 24 high. With anchorY 0, its y is its bottom edge, 13 above
			// the bottom of the screen.
			FSliceSprite bottomBar = new FSliceSprite("station_focus_bottom_bg",Futile.screen.width,24,0,3,0,3);
			bottomBar.anchorY = 0;
			bottomBar.y = -Futile.screen.halfHeight+13;
			_departHudContain.AddChild(bottomBar);
			
			TRButton depart = new TRButton("depart_button");
			depart.x = Futile.screen.halfWidth-depart.width/2-6;
			depart.y = bottomBar.y+bottomBar.height*.5f-1;
			depart.SignalRelease += HandleDepart;
			
			_departHudContain.AddChild(depart);

			_statusLbl = new FLabel("silkscreen",String.Empty);
			_departHudContain.AddChild(_statusLbl);
			_statusLbl.y = bottomBar.y+bottomBar.height/2-1;
			_statusLbl.anchorX = 0;
			_statusLbl.x = -Futile.screen.halfWidth + 6;
			UpdateStatusLabel();
			
			AddChild(_departHudContain);
		}
		
		
		if(_departMode){
			// Hidden until addLeg adds a leg. It sits in the top right corner of the map width,
			// moved down by yOffset.
			_undoBtn = new TRButton("undo_button");
			_undoBtn.x = _halfScreenWidth-_undoBtn.sprite.width/2-6;
			_undoBtn.y = Futile.screen.halfHeight-_undoBtn.sprite.height/2-2-yOffset;
			_undoBtn.SignalRelease += HandleUndo;
			_undoBtn.isVisible = false;
			AddChild(_undoBtn);
		}


		_zoomBtn = new TRButton("map_zoomin");
		_zoomBtn.x = -_halfScreenWidth+_zoomBtn.sprite.width/2+2;
		_zoomBtn.y = Futile.screen.halfHeight-_zoomBtn.sprite.height/2-2-yOffset;
		_zoomBtn.SignalRelease += HandleZoomMap;
		AddChild(_zoomBtn);


		// Tutorial hand-off: only when the current step is Step16 and Step17 is not yet done. It
		// marks Step16 complete and sets _firstTouch so HandleUpdate stops following a focus
		// train. It then resets zoom to 1, centres a fixed city ID, and highlights another city's
		// dot with its rectangle widened to 60.
		if( (TRTutorial.CurrentStep() == TRTutorialStep.Step16) && 
		   !TRTutorial.ItemComplete(TRTutorialStep.Step17)){


			TRTutorial.Complete(TRTutorialStep.Step16);

			_firstTouch = true;
			scaleMap(1);
			scrollTo(cityDotForCityID(54).position);

			Rect r = cityDotForCityID(48).GlobalRect();
			r.width = 60;

			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step17,r));

		}

	}

	/// <summary>
	/// Builds a set of end city IDs from _departTrain.jobs. It then walks every city, not only
	/// shown ones, pulsing those in the set and stopping the pulse on all others, and refreshes
	/// each dot. Outside depart mode the set stays empty, so every pulse is switched off.
	/// </summary>
	public void updateWithJobs(List<TRJobInfo> jobs){
		Dictionary<int,bool> jobCities = new Dictionary<int, bool>();
		if(_departMode){
			foreach(TRJobInfo job in _departTrain.jobs){
				TRGame.Log("On board job going to: "+TRCities.cityWithID(job.endCityID).name);
				jobCities[job.endCityID] = true;
			}
		}

		foreach(TRCity city in TRCities.cities){
			if(_departMode && jobCities.ContainsKey(city.cityID) && jobCities[city.cityID]){
				city.cityDot.pulse(true);
			}else{
				city.cityDot.pulse(false);
			}
			city.cityDot.updateCity(city);
		}
	}
	
	/// <summary>
	/// Vertical shift from the "yOffset" argument, defaulting to 0, subtracted when placing the top
	/// buttons.
	/// </summary>
	float yOffset;
	/// <summary>
	/// Second half of the screenshot sequence, called from HandleUpdate when the step counter
	/// reaches 2. Resetting the counter first lets normal updates resume next frame. The camera
	/// renders once into a 2048 by 1024 render texture with a 24-bit depth buffer. The pixels are
	/// read into an RGB24 texture, the camera target and active render texture are restored to
	/// null, and the PNG is written to screen.png under the persistent data path.
	/// </summary>
	void ScreenShot2(){
		TRGame.Log("ScreenShot2()");

		_screenShotStep = 0;

		int w = 2048;
		int h = 1024;


		RenderTexture targetTexture = new RenderTexture(w, h, 24);
		Futile.instance.camera.targetTexture = targetTexture;
		Texture2D renderResult = new Texture2D(w, h, TextureFormat.RGB24, false);


		Futile.instance.camera.Render();
		RenderTexture.active = targetTexture;
		renderResult.ReadPixels(new Rect(0, 0, w, h), 0, 0);



		Futile.instance.camera.targetTexture = null;
		RenderTexture.active = null;
		
		byte[] bytes = renderResult.EncodeToPNG();
		string filename = Application.persistentDataPath + "/screen.png";
		System.IO.File.WriteAllBytes(filename, bytes);
		TRGame.Log(filename);

	}

	int _screenShotStep;
	/// <summary>
	/// Prepares a screenshot. The map is scaled to half the inverse display scale and moved to x
	/// 10000, and the camera is shifted by the same 10000, so the map origin stays in the middle of
	/// the view. The game atlas is switched to trilinear filtering. Step 1 makes HandleUpdate wait
	/// one frame before capturing, so the new layout is rendered first.
	/// </summary>
	void ScreenShot(){
		TRGame.Log("ScreenShot()");

		_mapContain.scale = Futile.displayScaleInverse/2f;
		_mapContain.SetPosition(10000,0);

		Vector3 camPos = Futile.instance.camera.transform.position;
		TRGame.Log("Camera Position Before:" + camPos);
		camPos.x += 10000;
		Futile.instance.camera.transform.position = camPos;

		Futile.atlasManager.GetAtlasWithName("Atlases/game").texture.filterMode = FilterMode.Trilinear;

		_screenShotStep = 1;
	}

	/// <summary>
	/// Sets zoom without re-clamping or keeping the centre; callers that need either follow with
	/// scrollTo.
	/// </summary>
	public void scaleMap(float newScale){
		_currentZoom = newScale;
		_mapContain.scale = newScale;
	}



	/// <summary>
	/// Puts map point p at screen centre by moving the container to minus p times scale, then
	/// clamps. Example: p (100, 50) at scale 2 gives a container position of (-200, -100) before
	/// clamping.
	/// </summary>
	public void scrollTo(Vector2 position){
		_mapContain.x = 0 - position.x*_mapContain.scale;
		_mapContain.y = 0 - position.y*_mapContain.scale;
		snapToEdge();
	}

	/// <summary>
	/// Inverse of scrollTo before clamping. Example: container at (-200, -100) with scale 2 gives
	/// (100, 50).
	/// </summary>
	public Vector2 centeredOn(){
		return new Vector2((-1.0f*_mapContain.x/_mapContain.scale),(-1.0f*_mapContain.y/_mapContain.scale));
	}


	/// <summary>
	/// Clamps the container so the background edges never move inside the view. Example: background
	/// width 2048, scale 0.5 and half screen width 240 give x limits of ±(512 − 240) = ±272. If the
	/// scaled background is smaller than the view, the lower bound is checked last and wins.
	/// </summary>
	public void snapToEdge(){
		//calc edges
		if(_mapContain.y > _mapBG.height/2*_mapContain.scale-Futile.screen.halfHeight+_hudOffset){
			_mapContain.y = _mapBG.height/2*_mapContain.scale-Futile.screen.halfHeight+_hudOffset;
		}
		if(_mapContain.y < -(_mapBG.height/2*_mapContain.scale)+Futile.screen.halfHeight){
			_mapContain.y = -(_mapBG.height/2*_mapContain.scale)+Futile.screen.halfHeight;
		}
		if(_mapContain.x > _mapBG.width/2*_mapContain.scale-_halfScreenWidth){
			_mapContain.x = _mapBG.width/2*_mapContain.scale-_halfScreenWidth;
		}
		if(_mapContain.x < -(_mapBG.width/2*_mapContain.scale)+_halfScreenWidth){
			_mapContain.x = -(_mapBG.width/2*_mapContain.scale)+_halfScreenWidth;
		}

		// Once momentum on an axis has all but died, that axis is rounded so the map comes to rest
		// on whole pixels.
		if(Mathf.Abs(_dragVel.x) < 0.00001f){
			_mapContain.x = Mathf.RoundToInt(_mapContain.x);
		}
		if(Mathf.Abs(_dragVel.y) < 0.00001f){
			_mapContain.y = Mathf.RoundToInt(_mapContain.y);
		}
	}
	
	
	/// <summary>
	/// The sound plays only when the trip accepts the leg. If the trip has any legs, the sprite
	/// then moves to the trip's end city, the last leg's track is redrawn with it, and the pose is
	/// set to the end of that leg. The trip's start time is reset to now and its end time
	/// recomputed, so the status label shows time from this moment.
	/// </summary>
	private void addLeg(int cityID){
		if(_departTrip.addLeg(cityID)){
			NBSoundManager.PlaySound("addLeg");
		}
		
		if(_departTrip.legs.Count > 0){
			TRCity useCity = TRCities.cityWithID(_departTrip.endCityID);
			Vector2 cityPosition = useCity.cityDot.position;
			_departTrainMap.x = cityPosition.x;
			_departTrainMap.y = cityPosition.y;
			TRTrack useTrack = TRTracks.trackWithID(_departTrip.legs.GetLastObject<TRTripLeg>().trackID);
			useTrack.mapLine.redrawTrack(_departTrainMap);
			_departTrainMap.rotation = useTrack.rotationTrain(_departTrip.legs.GetLastObject<TRTripLeg>().startCityID,_departTrip.legs.GetLastObject<TRTripLeg>().distance);
			_departTrip.startTime = DateTime.Now;
			_departTrip.updateEndTime();
			UpdateStatusLabel();
			_undoBtn.isVisible = true;
		}
	}

	/// <summary>
	/// Set from the "jobsList" argument. When present, status updates go to it, and _statusLbl is
	/// not used.
	/// </summary>
	private TRJobsMapList _jobsList;
	public void UpdateStatusLabel ()
	{
		if(_jobsList!= null){
			_jobsList.UpdateStatusLabel();
			return;
		}

		int seconds = (int)_departTrip.secondsLeft();
		// Example: 3 of 5 cars with 125 seconds left gives "3/5 cars, " plus secondsToString(125),
		// then " @ " and the train speed. With no seconds left, only "3/5 cars" is shown.
		_statusLbl.text = _departTrain.carCount()+"/"+_departTrain.maxCars()+" cars"+((seconds>0)? ", "+NBUtils.secondsToString(seconds)+" @ "+_departTrain.trainSpeedMPH() : String.Empty);
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		_dragLength = 0;
		_dragVel.x = _dragVel.y = 0;
		_dragStart = touch.position;
		// Accepts every touch and clears the drag length and velocity, so a release without
		// movement counts as a tap.
		return true;
	}
	public void HandleSingleTouchMoved(FTouch touch)
	{
		// While a tutorial item is showing, moves are ignored, so the drag length stays 0 and the
		// release is still handled as a tap.
		if(TRTutorial.tutorialShowing){
			return;
		}
		
		_isDragging = true;
		// Any drag stops HandleUpdate from following the focus train.
		_firstTouch = true;

		var xDelta = touch.position.x - _dragStart.x;
	
		var yDelta = touch.position.y - _dragStart.y;
		
		_dragVel.x = xDelta;
		_dragVel.y = yDelta;
		
		
		_dragLength += Math.Abs(xDelta)+Math.Abs(yDelta);
		
		_mapContain.x += xDelta;
		_mapContain.y += yDelta;
		snapToEdge();
		
		
		_dragStart = touch.position;
	}

	public void HandleFuelWarningDlg(TRDialog dlg){
		// Index 1 is the "Refuel" button. Example: fuel cost 500 with 320 bux shows a shortfall of
		// 180. Otherwise the cost is paid, and fuel is filled to engine capacity.
		if(dlg.buttonIdx==1){
			if(_departTrain.fuelCost() > TRPlayer.bux){
				int diff = _departTrain.fuelCost()-TRPlayer.bux;
				TRDialog nb = new TRDialog("You need "+diff.ToString("n0")+" more bux to buy fuel.","Get Bux,OK",false,(TRDlgEffect.None));
				nb.SignalSelection+= TRGame.getBux;
				TRDialogQueue.addDialog(nb);
			}else{
				TRPlayer.bux -= _departTrain.fuelCost();
				_departTrain.fuel = _departTrain.engineInfo.fuelCapacity;
				
				
				// The leading blank lines leave room for the fuel sprite, which is added 30 above
				// the dialog's centre.
				TRDialog newDialog = new TRDialog("\n\n\n\n\nYour train has been fully refueled!","continue",false,TRDlgEffect.None);
				TRDialogQueue.addDialog(newDialog);
				FSprite img = new FSprite("fullfuel");
				img.y = 30;
				newDialog.AddChild(img);
				
			}
		}
	}

	/// <summary>
	/// Callback for the claim-track dialog, which is only opened from depart-mode taps, so
	/// _departTrain is set. Index 1 is "claim track". The price is the track's buy cost for the
	/// departing engine. On success, the track is given to the departing train, and in depart mode
	/// a leg is added toward the track's far end from where the planned trip now ends.
	/// </summary>
	public void HandleRRTrackBuyDlg(TRDialog dlg)
	{
		TRTrack useTrack = (TRTrack)dlg.data;

		if(dlg.buttonIdx==1){
			if(TRPlayer.coins >= useTrack.BuyCost(_departTrain.engineInfo)){
				useTrack.ownerID = _departTrain.trainID;
				TRPlayer.coins -= useTrack.BuyCost(_departTrain.engineInfo);

				useTrack.Redraw();

				if(_departMode){
					int useCity = (_departTrip.legs.Count > 0) ? _departTrip.legs.GetLastObject<TRTripLeg>().endCityID : _departTrip.startCityID;

					if(useTrack.cityAID == useCity){
						addLeg(useTrack.cityBID);
					}else{
						addLeg(useTrack.cityAID);

					}
					if(SignalMapChanged != null){
						SignalMapChanged();
					}
				}

				// Tutorial hand-off from Step40 to Step41, pointing at the jobs list's depart
				// button; it runs only when a jobs list was supplied.
				if(_jobsList != null && !TRTutorial.ItemComplete(TRTutorialStep.Step41)){
					TRTutorial.Complete(TRTutorialStep.Step40);
					
					TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step41,FSpriteExtension.GlobalRect(_jobsList.departBtn.sprite)));
				}

			}else{

				int diff = useTrack.BuyCost(_departTrain.engineInfo)-TRPlayer.coins;
				TRDialog nb = new TRDialog("You need "+diff.ToString("n0")+" more coins to buy this track.","Get Coins,OK",false,(TRDlgEffect.None));
				nb.SignalSelection+= TRGame.getCoins;
				TRDialogQueue.addDialog(nb);
			}
		}
	}
	
	public void HandleSingleTouchEnded(FTouch touch)
	{
		_isDragging = false;
		
		// Anything under 5 summed pixels of movement counts as a tap; longer drags end here with
		// only momentum left.
		if (_dragLength < 5)
		{
			if(_departMode){
				foreach(TRCity thisCity in mapCities){
					if(thisCity.unlocked && thisCity.cityDot.cityClicked(touch, _currentZoom)){
						// Legs are chained from the planned trip's last end city, or from its
						// start city when it has no legs yet.
						int useCity = (_departTrip.legs.Count > 0) ? _departTrip.legs.GetLastObject<TRTripLeg>().endCityID : _departTrip.startCityID;
						TRTrack pt = TRTracks.trackBetweenCities(useCity,thisCity.cityID);

						TRGame.Log("Check track between "+TRCities.cityWithID(useCity).name+" and "+thisCity.name);
						// Fuel check on the whole trip so far plus this hop. Example: trip
						// distance 120 and hop 80 need 200. With current fuel 150 and capacity
						// 300, the refuel offer appears, with a shortfall of ceil(200 − 150) = 50
						// and a time of 50 × 10 = 500 seconds. If capacity were below 200, the
						// capacity message would appear instead.
						if((_departTrip.distanceToCity(thisCity.cityID)+_departTrip.distance) > _departTrain.currentFuel){
							//handle scenarios and error msgs
							if((_departTrip.distanceToCity(thisCity.cityID)+_departTrip.distance) > _departTrain.engineInfo.fuelCapacity){
								TRDialog nDlg = new TRDialog("This train doesn't have the fuel capacity to reach that desination. Adding fuel cars to a train will increase its range!","ok",false,TRDlgEffect.None);
								TRDialogQueue.addDialog(nDlg);
							}else{
								// calc missing fuel
								int reqFuel = (int)Mathf.Ceil((_departTrip.distanceToCity(thisCity.cityID)+_departTrip.distance)-_departTrain.currentFuel);
								string strFuelTime = NBUtils.secondsToString(reqFuel*10);
								TRDialog nd = new TRDialog("This train needs "+strFuelTime+" more refueling time to make this trip.\n\nRefuel now for "+_departTrain.fuelCost().ToString("n0")+" bux?","cancel,Refuel",false,TRDlgEffect.None);
								nd.SignalSelection+= HandleFuelWarningDlg;
								nd.data = thisCity.cityID;
								TRDialogQueue.addDialog(nd);
							}
						}else{

							if(pt!=null && !pt.unlocked){
								// Both end cities must be licensed; && stops at the first failure,
								// so at most one license dialog is queued.
								if(LicenseCheck(pt.cities[0]) && LicenseCheck(pt.cities[1])){



									if(!TRTutorial.ItemComplete(TRTutorialStep.Step16)){
										return;
									}

									TRDialog nd = new TRDialog("Build a track from "+TRCities.cityWithID(useCity).name+" to "+thisCity.name+" for "+pt.Cost.ToString("n0")+" coins?","cancel,Build track",false,(TRDlgEffect.None));
									nd.data = pt;
									nd.SignalSelection+= HandleUnlockSelection;
									TRDialogQueue.addDialog(nd);
								}
								return;
							}else if(pt!=null && pt.ownerID != _departTrain.trainID){


								TRDialog nd=null;

								// Claiming another train's track is blocked until tutorial Step38
								// is done.
								if(!TRTutorial.ItemComplete(TRTutorialStep.Step38)){
									return;
								}


								if(pt.ownerID == -1){
									nd = new TRDialog("This track section is not currently owned by any train.\n\n"+"Pay "+pt.BuyCost(_departTrain.engineInfo).ToString("n0")+"  coins to claim track section for this train?","cancel,claim track",false,(TRDlgEffect.None));
									nd.data = pt;
								}else{
									TRTrainInfo ownerTrain = TRPlayer.TrainInfoWithId(pt.ownerID);
									ownerTrain.trip.checkComplete();
									// A track cannot change owner while its current owner's
									// unfinished trip uses it; in that case nd stays null and no
									// claim dialog is queued.
									if(!ownerTrain.trip.complete && ownerTrain.trip.trackOnTrip(pt.trackID)){
										//ALERT
										TRDialog sDlg = new TRDialog("You cannot purchase a track while another train is on it!","continue",false,(TRDlgEffect.None));
										TRDialogQueue.addDialog(sDlg);
									}else{
										nd = new TRDialog("This track section is already owned by "+ownerTrain.name +". Only one train can operate on a track section!\n\nSwitch ownership of track section to current train for "+pt.BuyCost(_departTrain.engineInfo).ToString("n0")+" coins?","cancel,claim track",false,(TRDlgEffect.None));
										nd.data = pt;
									}

								}

								if(nd != null && !TRTutorial.ItemComplete(TRTutorialStep.Step40)){
									TRTutorial.Complete(TRTutorialStep.Step39);
									
									// During the Step39 to Step40 tutorial, the buy cost is
									// credited before the dialog opens, so the claim callback's
									// deduction leaves the player's coins unchanged.
									TRPlayer.coins += pt.BuyCost(_departTrain.engineInfo);
									
									TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step40,FSpriteExtension.GlobalRect(nd.ButtonWithIndex(1).sprite)));
								}

								if(nd != null){
									nd.SignalSelection+= HandleRRTrackBuyDlg;
									TRDialogQueue.addDialog(nd);
								}

							}else{
								TRGame.Log("add city");
								// Reached when no track links the cities or the track is this
								// train's own; the trip's addLeg result decides whether the leg is
								// accepted.
								addLeg(thisCity.cityID);
								return;
							}
						}
					}else if(thisCity.cityDot.cityClicked(touch, _currentZoom)){

						TRGame.Log("city clicked!");

						int useCity = (_departTrip.legs.Count == 0) ? _departTrip.startCityID : _departTrip.legs.GetLastObject<TRTripLeg>().endCityID;
						TRTrack pt = TRTracks.trackBetweenCities(useCity,thisCity.cityID);
						
						if(pt != null && !pt.unlocked){
							if(LicenseCheck(pt.cities[0]) && LicenseCheck(pt.cities[1])){
								if(!TRTutorial.ItemComplete(TRTutorialStep.Step16)){
									return;
								}

								TRDialog nd = new TRDialog("Build a track from "+TRCities.cityWithID(useCity).name+" to "+thisCity.name+" for "+pt.Cost.ToString("n0")+" coins?","cancel,build track",false,(TRDlgEffect.None));
								nd.data = pt;
								nd.SignalSelection+= HandleUnlockSelection;
								TRDialogQueue.addDialog(nd);
							}
							return;
						}
					}
				}
			}else if( _placeTrain != null){
				foreach(TRCity thisCity in mapCities){
					if(thisCity.cityDot.cityClicked(touch,_currentZoom)){
						if(thisCity.unlocked){
							TRGame.Log("Placing new train in city: "+thisCity.name);
							TRPlayer.coins -= TRGame.newRRCost();
							// Assumes the city has at least one track. The leg runs from that
							// track's other city into the tapped city. Example: track cities A 3
							// and B 7, tapped 7: start is 3 and end is 7.
							TRTrack anyTrack = TRTracks.tracksWithCityID(thisCity.cityID)[0];
							TRTripLeg newLeg = new TRTripLeg();
							newLeg.startCityID = (anyTrack.cityAID == thisCity.cityID) ? anyTrack.cityBID : anyTrack.cityAID;
							newLeg.endCityID = (anyTrack.cityAID == newLeg.startCityID) ? anyTrack.cityBID : anyTrack.cityAID;
							newLeg.trackID = anyTrack.trackID;
							TRTrip newTrip = new TRTrip();
							// A start time of Unix epoch zero, with both complete flags set, makes
							// the new train appear already arrived at the tapped city.
							newTrip.startTime = NBUtils.ConvertFromUnixTimestamp(0);
							newTrip.startCityID = newLeg.startCityID;
							newTrip.endCityID = newLeg.endCityID;
							newTrip.legs.Add(newLeg);
							_placeTrain.trip = newTrip;
							newTrip.distance = anyTrack.distance;
							newTrip.complete = true;
							newTrip.offloadComplete = true;
							newTrip.trainID = _placeTrain.trainID;
							TRYard.addItem(_placeTrain.engineInfo.engineID,TRYardType.engine,-1);
							TRPlayer.trains.Add(_placeTrain);
							TRGame.viewTrain(_placeTrain.trainID);
							TRGame.instance.gameHud.hideClose();
							TRGame.instance.hideMap();
							TRDialog nDlg = new TRDialog("Congratulations on starting a new Railroad!\n\nYou can re-name your new railroad on the train info screen.","continue",false,TRDlgEffect.Confetti);

							if(!TRTutorial.ItemComplete(TRTutorialStep.Step37)){
								TRTutorial.Complete(TRTutorialStep.Step36);

								TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step37,FSpriteExtension.GlobalRect(nDlg.ButtonWithIndex(0).sprite)));

							}

							// The new-railroad dialog is linked to the station page's next
							// tutorial step only when that page is current.
							if(TRGame.instance.CurrentPage().GetType() == (typeof(TRStationPage))){
								nDlg.SignalSelection += ((TRStationPage)TRGame.instance.CurrentPage()).HandleStartTut38;
							}

							TRDialogQueue.addDialog(nDlg);

							// Achievements unlock at fleet sizes of 4, 8, 12 and 16 trains, each
							// checked independently after the new train is added.
							if(!NBAchievement.IsComplete(TRAchievementType.TinyTycoon) && TRPlayer.trains.Count >= 4){
								NBAchievement.Complete(TRAchievementType.TinyTycoon,100);
							}
							if(!NBAchievement.IsComplete(TRAchievementType.TrainEmpire) && TRPlayer.trains.Count >= 8){
								NBAchievement.Complete(TRAchievementType.TrainEmpire,100);
							}
							if(!NBAchievement.IsComplete(TRAchievementType.SteelTitan) && TRPlayer.trains.Count >= 12){
								NBAchievement.Complete(TRAchievementType.SteelTitan,100);
							}
							if(!NBAchievement.IsComplete(TRAchievementType.IronFleet) && TRPlayer.trains.Count >= 16){
								NBAchievement.Complete(TRAchievementType.IronFleet,100);
							}
						}else{
							TRDialog noDlg = new TRDialog("Trains can only be placed in cities connected by tracks.","ok",false,TRDlgEffect.None);
							TRDialogQueue.addDialog(noDlg);
						}
						return;
					}
				}
			}else if(!_miniMode){
				
				// Trains are checked before cities and tracks, and are skipped entirely during
				// tutorial Step17; the first hit closes the map and opens that train's view.
				if(TRTutorial.CurrentStep() != TRTutorialStep.Step17){
					foreach(TRTrainMap tm in mapTrains){
						if(tm.trainClicked(touch) ){
							TRGame.viewTrain(tm.trainInfo,false);
							TRGame.instance.gameHud.hideClose();
							TRGame.instance.hideMap();
							return;
						}
					}
				}
				
				// CITIES
				foreach(TRCity thisCity in mapCities){
					if(thisCity.cityDot.cityClicked(touch, _currentZoom)){

						// During Step17, city taps are swallowed so the tutorial can steer the
						// player to a track.
						if(TRTutorial.CurrentStep() == TRTutorialStep.Step17){
							return;
						}

						if(thisCity.unlocked){
							Dictionary<string,object> args = new Dictionary<string, object>();
							args["cityID"] = thisCity.cityID;
							TRGame.instance.GoToPage(TRPageType.StationPage,args);
							TRGame.instance.gameHud.hideClose();
							TRGame.instance.hideMap();
							return;
						}
					}
				}
				
				// Tracks
				foreach(TRTrack track in TRTracks.tracks){
					if(track.shouldShow && track.trackClicked(touch)){


						if(!TRTutorial.ItemComplete(TRTutorialStep.Step16)){
							return;
						}

						if(!_departMode && !track.unlocked){

							TRCity cityA = TRCities.cityWithID(track.cityAID);
							TRCity cityB = TRCities.cityWithID(track.cityBID);
							
							// The city to license is the locked end of the track, which is B
							// whenever A is unlocked.
							TRCity newCity = (cityA.unlocked) ? cityB:cityA;
							
							if(LicenseCheck(newCity)){
								TRDialog n = new TRDialog("Build a track from "+TRCities.cityWithID(track.cityAID).name+" to "+TRCities.cityWithID(track.cityBID).name+" for "+track.Cost.ToString("n0")+" coins?","cancel,build track",false,(TRDlgEffect.None));
								n.data = track;

								// Before tutorial Step18, only track 67 can be bought; taps on
								// other locked tracks do nothing.
								if(!TRTutorial.ItemComplete(TRTutorialStep.Step18)){
									if(track.trackID != 67){
										return;
									}
									
									if(TRTutorial.CurrentStep() == TRTutorialStep.Step17){
										TRTutorial.Complete(TRTutorialStep.Step17);
									}
									
									TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step18,FSpriteExtension.GlobalRect(n.ButtonWithIndex(1).sprite)));
								}


								n.SignalSelection+= HandleUnlockSelection;
								TRDialogQueue.addDialog(n);
							}
						}else{
							// A tapped unlocked track opens the train occupying it, or otherwise
							// offers scrapping unless it is the last unlocked track.
							if(track.mapLine.occupied){
								TRGame.viewTrain(track.mapLine.occTrain,false);
								TRGame.instance.gameHud.hideClose();
								TRGame.instance.hideMap();
							}else{
								if(TRTracks.UnlockedCount() == 1){
									TRDialogQueue.addDialog(new TRDialog("Cannot scrap track, you must keep at least one track section open at all times!","Continue",false,TRDlgEffect.None));
								}else{
									TRDialog n = new TRDialog("Scrap and sell this track between "+TRCities.cityWithID(track.cityAID).name+" and "+TRCities.cityWithID(track.cityBID).name+" for "+track.SellCost.ToString("n0")+" coins?","cancel,sell track",false,(TRDlgEffect.None));
									n.data = track;
									n.SignalSelection+= HandleScrapTrack;
									TRDialogQueue.addDialog(n);
								}
							}
						}
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Linear search over shown cities; returns null for cities without a dot on this map.
	/// </summary>
	public TRCityDot cityDotForCityID(int cityID){
		foreach(TRCity thisCity in mapCities){
			if(cityID == thisCity.cityID){
				return thisCity.cityDot;
			}
		}
		return null;
	}



	public TRTrackLine trackLineForTrackID(int trackID){
		foreach(TRTrackLine line in mapTracks){
			if(line.track.trackID == trackID){
				return line;
			}
		}
		return null;
	}




	/// <summary>
	/// Returns false and queues a dialog offering a license when the player has none for the city's
	/// region.
	/// </summary>
	private bool LicenseCheck(TRCity newCity){
		if(!TRPlayer.licences.ContainsKey(newCity.region)){
			TRDialog newDialog = new TRDialog("You need to purchase a "+newCity.region+" region license to unlock this track.","Get License,OK",false,TRDlgEffect.None);
			newDialog.SignalSelection+= HandleLicenseError;
			TRDialogQueue.addDialog(newDialog);
			return false;
		}
		return true;
	}
	
	private void HandleLicenseError (TRDialog dlg)
	{
		// Index 0 is "Get License". The mini map clears the menu container instead of hiding the
		// map before opening the license menu.
		if(dlg.buttonIdx==0){
			if(_miniMode){
				TRGame.instance.menuContainer.RemoveAllChildren();
			}else{
				TRGame.instance.hideMap();
			}
			TRMenu licenseMenu = new TRLicenseMenu(null);
			TRGame.instance.menuContainer.addMenu(licenseMenu,true);
		}
	}
	

	/// <summary>
	/// Index 1 is "sell track". It refunds the sell cost, locks and un-owns the track, and then
	/// rechecks both end cities. A city stays unlocked only while at least one of its tracks is
	/// unlocked. Example: a city with two unlocked tracks keeps one and stays unlocked.
	/// </summary>
	private void HandleScrapTrack (TRDialog dlg)
	{
		if(dlg.buttonIdx==1){
		TRTrack removeTrack = (TRTrack)dlg.data;
		
		TRPlayer.coins +=removeTrack.SellCost;
		
		NBSoundManager.PlaySound("scrap");
		
		removeTrack.unlocked = false;
		removeTrack.ownerID = -1;
		removeTrack.Redraw();
		
		foreach(TRCity city in removeTrack.cities){
			if(city.unlocked){
				int conUnlocked = 0;
				List<TRTrack> cityTracks = TRTracks.tracksWithCityID(city.cityID);
				foreach(TRTrack ct in cityTracks){
					if(ct.unlocked){
						conUnlocked+=1;
					}
				}
				city.unlocked = (conUnlocked > 0);
				city.Redraw();
			}
		}
		}
	}
	
	void HandleUnlockCityDialog (TRDialog dlg)
	{
	}



	/// <summary>
	/// Index 1 is "build track". Buying unlocks and redraws the track, advances the tutorial to the
	/// step that points at the hud close button, and unlocks any end city that was still locked.
	/// </summary>
	void HandleUnlockSelection (TRDialog dlg)
	{	TRGame.Log("handle");
		if(dlg.buttonIdx == 1){ // buy selected
		TRTrack buyTrack = (TRTrack)dlg.data;
			TRGame.Log(buyTrack.Cost + " - " + TRPlayer.coins);
			
			if(TRPlayer.coins >= buyTrack.Cost){
				NBSoundManager.PlaySound("buildTrack");
				TRPlayer.coins -= buyTrack.Cost;
				buyTrack.unlockTrack();
				buyTrack.Redraw();
				
				List<TRCity> newCities = new List<TRCity>();

				if(!TRTutorial.ItemComplete(TRTutorialStep.Step20)){
					TRTutorial.Complete(TRTutorialStep.Step19);

					if(TRTutorial.CurrentStep() == TRTutorialStep.Step18){
						TRTutorial.Complete(TRTutorialStep.Step18);
					}

					TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step20,FSpriteExtension.GlobalRect(TRGame.instance.gameHud._closeButton.sprite)));
				}
				
				//foreach unlocked CITY add new Cities and update colors
				foreach(TRCity newUnlockedCity in buyTrack.cities){
					// Add New city and line to map
					if(!newUnlockedCity.unlocked){
						newCities.Add(newUnlockedCity);
						
						newUnlockedCity.unlockCity();
						newUnlockedCity.Redraw();

						TRDialog nd = new TRDialog("Great work! Your railroad network has been expanded to include the city of "+newUnlockedCity.name+"!","continue",false,(TRDlgEffect.Confetti));
						nd.SignalSelection+= HandleUnlockCityDialog;
						TRDialogQueue.addDialog(nd);
						
						
						
						// Unlocked visible cities are counted per region after each newly unlocked
						// city. Each region's two achievements fire when its count reaches the
						// thresholds written below.
						Dictionary<string,int> regions = new Dictionary<string, int>();
						foreach(TRCity c in TRCities.visibleCities){
							if(c.unlocked){
								if(regions.ContainsKey(c.region)){
									regions[c.region]++;
								}else{
									regions[c.region] = 1;
								}
							}
						}

						if(!NBAchievement.IsComplete(TRAchievementType.OperationEurope) && regions.ContainsKey("Europe") && regions["Europe"]>=13){
							NBAchievement.Complete(TRAchievementType.OperationEurope,100);
						}
						if(!NBAchievement.IsComplete(TRAchievementType.MonopolyEurope) && regions.ContainsKey("Europe") && regions["Europe"]>=26){
							NBAchievement.Complete(TRAchievementType.MonopolyEurope,100);
						}

						if(!NBAchievement.IsComplete(TRAchievementType.OperationAfrica) && regions.ContainsKey("Africa") && regions["Africa"]>=7){
							NBAchievement.Complete(TRAchievementType.OperationAfrica,100);
						}
						if(!NBAchievement.IsComplete(TRAchievementType.MonopolyAfrica) && regions.ContainsKey("Africa") && regions["Africa"]>=15){
							NBAchievement.Complete(TRAchievementType.MonopolyAfrica,100);
						}

						if(!NBAchievement.IsComplete(TRAchievementType.OperationNorthAmerica) && regions.ContainsKey("North America") && regions["North America"]>=15){
							NBAchievement.Complete(TRAchievementType.OperationNorthAmerica,100);
						}
						if(!NBAchievement.IsComplete(TRAchievementType.MonopolyNorthAmerica) && regions.ContainsKey("North America") && regions["North America"]>=32){
							NBAchievement.Complete(TRAchievementType.MonopolyNorthAmerica,100);
						}

						if(!NBAchievement.IsComplete(TRAchievementType.OperationAsia) && regions.ContainsKey("Asia") && regions["Asia"]>=18){
							NBAchievement.Complete(TRAchievementType.OperationAsia,100);
						}
						if(!NBAchievement.IsComplete(TRAchievementType.MonopolyAsia) && regions.ContainsKey("Asia") && regions["Asia"]>=37){
							NBAchievement.Complete(TRAchievementType.MonopolyAsia,100);
						}

						if(!NBAchievement.IsComplete(TRAchievementType.OperationSouthAmerica) && regions.ContainsKey("South America") && regions["South America"]>=7){
							NBAchievement.Complete(TRAchievementType.OperationSouthAmerica,100);
						}
						if(!NBAchievement.IsComplete(TRAchievementType.MonopolySouthAmerica) && regions.ContainsKey("South America") && regions["South America"]>=14){
							NBAchievement.Complete(TRAchievementType.MonopolySouthAmerica,100);
						}

						if(!NBAchievement.IsComplete(TRAchievementType.OperationOceania) && regions.ContainsKey("Oceania") && regions["Oceania"]>=6){
							NBAchievement.Complete(TRAchievementType.OperationOceania,100);
						}
						if(!NBAchievement.IsComplete(TRAchievementType.MonopolyOceania) && regions.ContainsKey("Oceania") && regions["Oceania"]>=12){
							NBAchievement.Complete(TRAchievementType.MonopolyOceania,100);
						}
						
					}
				}
				TRGame.Log(newCities.Count);
				// Reveals the frontier of each newly unlocked city. Every locked, hidden track
				// touching it is shown, and every locked, hidden city at those tracks' ends gets a
				// dot and joins mapCities, so it can now be tapped.
				foreach(TRCity newCity in newCities){
					TRGame.Log(newCity.name);
					foreach(TRTrack citytrack in TRTracks.tracksWithCityID(newCity.cityID)){
						if(!citytrack.unlocked && !citytrack.shouldShow){
							citytrack.shouldShow = true;
							
							citytrack.Redraw();
							
							foreach(TRCity showCity in citytrack.cities){
								if( !showCity.unlocked && !showCity.shouldShow){
									showCity.shouldShow = true;
									mapCities.Add(showCity);

									showCity.cityDot.addImg(showCity);
									showCity.cityDot.addLbl(showCity);
									_cityContain.AddChild(showCity.cityDot);


								}
							}
						}
					}
				}
				if(TRPlayer.level >= 3){
					TRTips.ShowTip(TRTip.TrackLayout);
				}
				
			}else{
				int diff = buyTrack.Cost-TRPlayer.coins;
				TRDialog nb = new TRDialog("You need "+diff.ToString("n0")+" more coins to build this track.","Get Coins,continue",false,(TRDlgEffect.None));
				nb.SignalSelection+= TRGame.getCoins;
				TRDialogQueue.addDialog(nb);
			}
		}
	}
	
	public void HandleUnlockTrack (TRDialog dlg)
	{
	}
	/// <summary>
	/// Ends dragging without clearing velocity, so the map keeps drifting.
	/// </summary>
	public void HandleSingleTouchCanceled(FTouch touch)
	{
		_isDragging = false;
	}
	
	/// <summary>
	/// Touch and update hooks are added here and must be removed in HandleRemovedFromStage, or the
	/// page keeps receiving events after it leaves the stage.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		Futile.touchManager.AddSingleTouchTarget(this);
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage ();
	}
	
	public override void HandleRemovedFromStage ()
	{
		TRGame.Log("TRMapPage RemovedFromStage()!");

		// The tween chain exists only in depart mode, hence the null check.
		if(_tweenChain != null){
			_tweenChain.complete();
			_tweenChain.destroy();
		}

		mapCities.Clear();
		mapTrains.Clear();
		_trackContain.RemoveAllChildren();
		_cityContain.RemoveAllChildren();
		_trainContain.RemoveAllChildren();
		_jobsList = null;
		
		Futile.instance.SignalUpdate -= HandleUpdate;
		
		Futile.touchManager.RemoveSingleTouchTarget(this);
		base.HandleRemovedFromStage ();
	}

	/// <summary>
	/// While a screenshot is pending, all other per-frame work is skipped. Step 1 advances to 2 on
	/// this frame, and step 2 captures on the next.
	/// </summary>
	public void HandleUpdate(){

		if(_screenShotStep > 0){
			if(_screenShotStep == 2){
				ScreenShot2();
			}else if(_screenShotStep == 1){
				_screenShotStep++;
			}

			return;
		}



		// Each train's complete flag is refreshed, then the train is placed and rotated at its
		// distance along its current leg. The focus train is followed until the first touch.
		foreach(TRTrainMap tm in mapTrains){
			tm.trainInfo.trip.checkComplete();
			TRTrack useTrack = TRTracks.trackWithID(tm.trainInfo.trip.currentLeg().trackID);
			Vector2 trainPos = useTrack.positionTrain(tm.trainInfo.trip.currentLeg().startCityID,tm.trainInfo.trip.distanceOnLeg());
			tm.x = trainPos.x;
			tm.y = trainPos.y;
			tm.rotation = useTrack.rotationTrain(tm.trainInfo.trip.currentLeg().startCityID,tm.trainInfo.trip.distanceOnLeg());
			
			if(!_firstTouch && tm.trainInfo == _focusTrain){
				scrollTo(tm.GetPosition());
			}
		}
		
		
		// Momentum after release: the velocity is applied and then cut by one eighth per frame.
		// Example: 16 becomes 14, then 12.25. Rounding in snapToEdge starts once the velocity
		// falls under 0.00001.
		if(!_isDragging){
			_mapContain.x += _dragVel.x;
			_mapContain.y += _dragVel.y;
			snapToEdge();
			
			_dragVel.x += (0-_dragVel.x)/8;
			_dragVel.y += (0-_dragVel.y)/8;
			
		}
		
		
	}

	/// <summary>
	/// Cycles the zoom through 0.5, 1 and 2, keeping the same map point centred; the point can
	/// shift only if clamping moves the view. The chosen zoom is saved under the key for the
	/// current mode.
	/// </summary>
	void HandleZoomMap(TRButton btn)
	{

		Vector2 oldCenter = centeredOn();
		TRGame.Log("old center: "+oldCenter.ToString());

		if(_currentZoom == _zoomScales[0]){
			scaleMap(_zoomScales[1]);
		}else if(_currentZoom == _zoomScales[1]){
			scaleMap(_zoomScales[2]);
		}else{
			scaleMap(_zoomScales[0]);
		}

		scrollTo(oldCenter);


		TRGame.Log("new center: "+centeredOn().ToString());

		PlayerPrefs.SetFloat((_miniMode)?"miniZoomLvl":"fullZoomLvl",_currentZoom);
	}
	
	/// <summary>
	/// Index 1 is the default zoom when none has been saved.
	/// </summary>
	private float[] _zoomScales = {.5f,1,2};
	
	/// <summary>
	/// Removes the last planned leg and moves the sprite to the trip's new end city. The removed
	/// track's highlight is cleared only if no remaining leg still uses the same track. The trip's
	/// times and the label are refreshed. With no legs left, undo hides and the sprite takes its
	/// pose from the train's previous trip.
	/// </summary>
	public void HandleUndo(TRButton btn)
	{
		if(_departTrip.legs.Count > 0){
			TRTripLeg remLeg = _departTrip.legs.GetLastObject<TRTripLeg>();
			_departTrip.remLastLeg();
			Vector2 cityPosition = TRCities.cityWithID(_departTrip.endCityID).cityDot.position;
			_departTrainMap.x = cityPosition.x;
			_departTrainMap.y = cityPosition.y;
			TRTrack remTrack = TRTracks.trackWithID(remLeg.trackID);
			if(!_departTrip.trackOnTrip(remTrack.trackID)){
				remTrack.mapLine.redrawTrack(null);
			}
			_departTrip.startTime = DateTime.Now;
			_departTrip.updateEndTime();
			UpdateStatusLabel();
			
			
			if(_departTrip.legs.Count>0){
				_undoBtn.isVisible = true;
				_departTrainMap.rotation = TRTracks.trackWithID(_departTrip.legs.GetLastObject<TRTripLeg>().trackID).rotationTrain(_departTrip.legs.GetLastObject<TRTripLeg>().startCityID,_departTrip.legs.GetLastObject<TRTripLeg>().distance);
			}else{
				_undoBtn.isVisible = false;
				TRTrack useTrack = TRTracks.trackWithID(_departTrain.trip.currentLeg().trackID);
				_departTrainMap.rotation = useTrack.rotationTrain(_departTrain.trip.legs.GetLastObject<TRTripLeg>().startCityID,_departTrain.trip.legs.GetLastObject<TRTripLeg>().distance);
			}
		}
	}
	
	/// <summary>
	/// Commits a plan with at least one leg. Fuel drops by the truncated distance; for example, 150
	/// fuel and 120.7 distance leave 30. The planned trip becomes the train's trip, starting now
	/// and not complete. The trip count, last arrival and distance since repair are updated, and
	/// trains below player level 4 are repaired automatically.
	/// </summary>
	public void HandleDepart(TRButton btn)
	{
		if(_departTrip.legs.Count > 0){
			_departTrain.fuel  = _departTrain.currentFuel - (int)_departTrip.distance;
			_departTrip.startTime = DateTime.Now;
			_departTrip.complete = false;
			_departTrip.updateEndTime();
			_departTrain.trip = _departTrip;
			_departTrain.numTrips ++;
			_departTrain.lastArrive = _departTrip.endTime;
			_departTrain.lastRepair += (int)_departTrip.distance;

			if(TRPlayer.level < 4){
				_departTrain.repairTrain();
			}
			NBSoundManager.PlaySound("horn_"+_departTrain.engineInfo.chugSound);
		}
	}

	/// <summary>
	/// Once true, HandleUpdate stops scrolling to the focus train. It is set by any drag and by the
	/// tutorial set-ups.
	/// </summary>
	bool _firstTouch;
	/// <summary>
	/// Runs only while Step36 is not done. It completes Step35, stops following, resets zoom to 1,
	/// centres a fixed city ID, and shows Step36 over another city's dot.
	/// </summary>
	public void startTut36(){

		if(!TRTutorial.ItemComplete(TRTutorialStep.Step36)){
			TRTutorial.Complete(TRTutorialStep.Step35);

			_firstTouch = true;
			scaleMap(1);
			scrollTo(cityDotForCityID(54).position);

			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step36,cityDotForCityID(48).GlobalRect()));
		}

	}

	TweenChain _tweenChain;


}

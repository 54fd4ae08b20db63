/*
 * Builds and runs the station screen for one city, with or without a player train parked on its
 * tracks. The constructor reads either a "trainInfo" or a "cityID" entry from args, offloads
 * finished trip legs, seeds a possible crate offer, and lays out the background, station art,
 * bystanders, the train and the bottom button bar before choosing a tutorial step. While the page
 * is on stage, HandleUpdate runs every frame to coast the dragged train back within bounds and
 * start the refuelling sound, and the touch handlers move the train by hand. The buttons open job,
 * station and train menus whose signals call back into the layover and reload handlers, which
 * share the _jobs list and _city.layovers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Page intended to be the top level train station page.
/// </summary>

public class TRStationPage : TRPage, FSingleTouchableInterface
{
    private FSprite _tracks;
    private FSprite _station;
    /// <summary>
    /// Height at which the train sits, 23 source pixels above the tracks' base after scaling;
    /// HandleReloadTrain reuses it to place a rebuilt train.
    /// </summary>
    private float _trackY;
    private FRepeatSprite _bg;

	/// <summary>
	/// Bystanders created in the constructor; the list is cleared and set to null when the page
	/// leaves the stage.
	/// </summary>
	private List<NBBitizen> _bitizens = new List<NBBitizen>();

	/// <summary>
	/// Null when the page opens with only a cityID and no train.
	/// </summary>
	public TRTrain _train;
	private TRTrainInfo _trainInfo;
	
	private TRScenery _scenery;
	
	/// <summary>
	/// Horizontal distance the touch moved in the last move event; after release HandleUpdate keeps
	/// applying it, shrinking it by one eighth per frame.
	/// </summary>
	private float _dragVel;
	/// <summary>
	/// Sum of the absolute per-move distances since the touch began.
	/// </summary>
	private float _dragLength;
	private Vector2 _dragStart;
	private bool _isDragging;
	private float _dragThreshold;
	
	private TRCity _city;
	private FContainer _jobsButtonContain = new FContainer();
	/// <summary>
	/// Holds the train so that HandleReloadTrain can swap it while it keeps its place in draw order
	/// below the bottom bar.
	/// </summary>
	private FContainer _trainContain = new FContainer();
	/// <summary>
	/// Jobs whose destinations are unlocked, plus this city's layovers; the same list object is
	/// handed to the jobs menu.
	/// </summary>
	private List<TRJobInfo> _jobs;
	private FLabel _jobsLbl;
	
	private bool _departing;
	private float _departSpeed;
	
	private TRButton departBtn;
	private TRButton jobsBtn;
	private TRButton infoBtn;
	private TRButton cityBtn;
	
	public bool correctTrainMovement	= true;
	
	private float _nextClick;
	private float _nextClack;
	
	private FLabel statusLabel;
	private FLabel _fuelLbl;
	
	private TRTrainSwitcher _switcher;
	
	/// <summary>
	/// The crate offered on this visit, or null; it is cleared on purchase or when it matches a job
	/// that already exists.
	/// </summary>
	public TRJobInfo _crate;
	private FSprite _crateBadge;
	private FLabel _crateBadgeLbl;
	private TRButton _crateBtn;
	
	public TRStationPage(Dictionary<string, object> args)
        : base(args)
    {	
		// Requests the events, repairing and shop tips once the player reaches levels 3, 4 and 5
		// respectively.
		if (TRPlayer.level >= 3)
			TRTips.ShowTip(TRTip.Events, false);
		if (TRPlayer.level >= 4)
			TRTips.ShowTip(TRTip.Repairing, false);
		if (TRPlayer.level >= 5)
			TRTips.ShowTip(TRTip.Shop, false);
		
		// Stays -1 if args holds neither key.
		int cityID = -1;
		
		if (args.ContainsKey("trainInfo"))
		{
			_trainInfo = (TRTrainInfo)args["trainInfo"];
			cityID = _trainInfo.trainInCity();
			
			// Marks the train as arrived at the end city of each leg that needs offloading, before
			// the train sprite and the job list are built from _trainInfo.
			foreach(TRTripLeg leg in _trainInfo.trip.legsNeedOffload())
			{
				_trainInfo.trainArrive(leg.endCityID);
			}
			
			_train = new TRTrain(_trainInfo);
            // The seed combines city, train and trip count, so reopening the same station on the
            // same trip gives the same crate roll; a purchase increments numTrips, which changes
            // the roll.
            System.Random r = new System.Random(cityID + _trainInfo.trainID + _trainInfo.numTrips);

            // Each branch draws a fresh r.Next(): about 1 in 20 gives a plain crate, and failing
            // that about 1 in 75 gives a special crate.
            if ((r.Next() % 20) == 1) //5% chance of a crate
            {
                TRCity endCity = TRCities.openCities[r.Next() % TRCities.openCities.Count];

                // Redraws until the destination differs from the current city, but accepts the
                // current city when only one city is open.
                while ((TRCities.openCities.Count > 1) && endCity.cityID == cityID)
                {
                    endCity = TRCities.openCities[r.Next() % TRCities.openCities.Count];
                }

                // Both city arguments are the chosen destination, and its value modifier is
                // zeroed.
                _crate = new TRJobInfo(1, endCity.cityID, endCity.cityID, 1, TRJobType.Crate, r.Next());
                _crate.valueModifier = 0;
            }
            else if ((r.Next() % 75) == 1) //1.33% chance of a special crate
            {
                TRCity endCity = TRCities.openCities[r.Next() % TRCities.openCities.Count];

                while ((TRCities.openCities.Count > 1) && endCity.cityID == cityID)
                {
                    endCity = TRCities.openCities[r.Next() % TRCities.openCities.Count];
                }

                _crate = new TRJobInfo(1, endCity.cityID, endCity.cityID, 1, TRJobType.SpecialCrate, r.Next());
                _crate.valueModifier = 0;
            }
		}
		else if (args.ContainsKey("cityID") )
		{
			// The value may be of any type, so it is parsed from its string form.
			cityID = int.Parse(args["cityID"].ToString());
		}
				
		_city = TRCities.cityWithID(cityID);
		
		_scenery = TRSceneries.instance().sceneryWithID(_city.sceneryID);
		
		// The image name pads the scenery ID to two digits, e.g. 7 gives Images/07_background; the
		// image is loaded before the repeat sprite uses it.
		Futile.atlasManager.LoadImage("Images/" + _scenery.sceneryID.ToString(
            "00") + "_background");
		_bg = new FRepeatSprite("Images/" + _scenery.sceneryID.ToString("00")
            + "_background", 256, 256);
		// Scales the tiles to full screen height, then divides by that scale so they still span
		// the screen: a 320-high screen over a 256 tile gives 1.25, and a 480-wide screen needs
		// width 384.
		_bg.scale = Futile.screen.height / _bg.height;
        _bg.width = Futile.screen.width / _bg.scale;
		_bg.anchorY = 0;
		_bg.y = -Futile.screen.halfHeight + 52;
		AddChild(_bg);
		
		_tracks = new FSprite ("station_tracks");
		_tracks.scale = Futile.screen.width / _tracks.width;
		_tracks.anchorY = 0;
		_tracks.y = -Futile.screen.halfHeight + 30;
		AddChild(_tracks);
		
		_station = new FSprite ("station_" + _city.stationID.ToString("000"));

		// The station must cover the whole screen width and the height above the tracks. The
		// smaller scale is kept only if it covers both; otherwise the larger is used. With scaleX
		// 1.5 and scaleY 2, 1.5 leaves the height short, so 2 is chosen and the sides overflow.
		float stationMinSizeY = Futile.screen.height - _tracks.height*_tracks.scaleY;
		float stationMinSizeX = Futile.screen.width;
		float scaleY = stationMinSizeY / _station.height;
		float scaleX = stationMinSizeX / _station.width;
		float stationScale = Mathf.Min(scaleX, scaleY);
		float stationScaleMax = Mathf.Max(scaleX, scaleY);
		if (((_station.width * stationScale) >= stationMinSizeX) && ((_station.height * stationScale) >= stationMinSizeY))
		{
			_station.scale = stationScale;
		}
		else
		{
			_station.scale = stationScaleMax;
		}
		
		_station.anchorY = 0;
		_station.y = _tracks.y + _tracks.height;
		AddChild(_station);
		
		// Ground line for the crate button and the bystanders: 9 source pixels above the station's
		// base, truncated to a whole unit.
		float bY = (int)(_station.y+9*_station.scale);
		
		_trackY = _tracks.y + 23*_tracks.scale;
		
		if (_trainInfo != null)
			_jobs = TRUtils.trainJobs(_trainInfo);
		else
			_jobs = new List<TRJobInfo>();
		
		// Drops jobs whose destination is still locked after refreshing that city; i-- keeps the
		// index on the element that slid into the removed slot.
		for (int i = 0; i < _jobs.Count; i++) {
			TRJobInfo job = _jobs[i];
			TRCity endC = TRCities.cityWithID(job.endCityID);
			endC.updateShouldShow();
			
			if (!endC.unlocked) {
				_jobs.RemoveAt(i);
				i--;
			}
		}
		
		// Layovers are added after the filter, so they stay whatever their destination's lock
		// state.
		_jobs.AddRange(_city.layovers);
		
		// No crate is offered at level 2 or below.
		if (TRPlayer.level <= 2)
			_crate = null;
		
		// A crate whose car, both cities and seed all match an existing job, here or on the train,
		// is withdrawn.
		foreach (TRJobInfo job in _jobs) {
			if (_crate != null && job.carID == _crate.carID &&
					job.startCityID == _crate.startCityID &&
					job.endCityID == _crate.endCityID &&
					job.passSeed == _crate.passSeed) {
				_crate = null;
			}
		}		
		
		if (_trainInfo != null)
        {
			foreach (TRJobInfo job in _trainInfo.jobs) {
				if (_crate != null && job.carID == _crate.carID &&
						job.startCityID == _crate.startCityID &&
						job.endCityID == _crate.endCityID &&
						job.passSeed == _crate.passSeed) {
					_crate = null;
				}
			}
        }
		
		if(_crate != null)
        {

			// Picks the button image for the crate type and places it at the right edge of the
			// screen on the ground line.
			if (_crate.jobType == TRJobType.SpecialCrate) {
				_crateBtn = new TRButton("specialcrate_small");
			}
			else if (_crate.jobType == TRJobType.Crate) {
				_crateBtn = new TRButton("crate_small");
			}
			
			_crateBtn.anchorY = 0;
			_crateBtn.y = bY;
			_crateBtn.x = Futile.screen.halfWidth - _crateBtn.sprite.width / 2f + 3;
			_crateBtn.SignalRelease += this.HandleBuyCrate;
			AddChild(_crateBtn);
		}
        for (int i = 0; i < 10; i++)
        {
            // Ten bystanders at random x positions on the ground line; Range(0, 42) yields 0 to
            // 41, so about one in 42 gets a random costume and the rest get null.
            NBBitizen b = new NBBitizen(RXRandom.Int(), 0, (UnityEngine.Random.Range(0, 42) == 0?NBCostumeTable.instance().randomCostume().name:null));
            b.drawBitizen();
            b.x = RXRandom.Range(-Futile.screen.halfWidth, Futile.screen.halfWidth);
            b.y = bY;
            _bitizens.Add(b);
            AddChild(b);
        }

        // Added after the bystanders and before the bottom bar, so the train draws over the
        // bystanders and under the buttons.
        AddChild(_trainContain);
        
        if (_trainInfo != null)
		{
			// The train's x is its front, with the cars trailing left; it starts 32 units short of
			// the right edge.
			_train.x = Futile.screen.halfWidth - 32;
			_train.y = _trackY;
			_trainContain.AddChild(_train);
		}
		
		FSliceSprite bottomBg = new FSliceSprite ("station_focus_bottom_bg", Futile.screen.width,28f,0f,3f,0f,3f);
		bottomBg.anchorY = 0;
		bottomBg.y = -Futile.screen.halfHeight + 13;
		AddChild(bottomBg);
		
		FSliceSprite cityBg = new FSliceSprite ("station_focus_cityname_bg", 96f, 13f ,0f,12f,0f,12f);
		cityBg.anchorY = 0;
		cityBg.y = bottomBg.y + bottomBg.height;
		AddChild(cityBg);
		
		statusLabel = new FLabel("silkscreen",string.Empty);
		AddChild(statusLabel);
		statusLabel.y = cityBg.y + cityBg.height/2 - 1;
		statusLabel.x = -2;
		// The label's text is filled here, before its text width is read for the dot's position.
		UpdateStatusLabel();
		FSprite dot = new FSprite("citydot");
		dot.SetPosition(statusLabel.x - statusLabel.textRect.width /2 + 54f, statusLabel.y);
		
		jobsBtn = new TRButton("station_focus_jobs_button");
		// Buttons run left to right from the left edge, 2 units apart; the train info button
		// exists only when there is a train.
		jobsBtn.x = -Futile.screen.halfWidth + jobsBtn.width/2 + 4;
		jobsBtn.y = bottomBg.y + bottomBg.height/2 - 1;
		jobsBtn.SignalRelease += HandleAddCars;
		AddChild(jobsBtn);
		
		cityBtn = new TRButton("station_focus_station_button");
		cityBtn.x = jobsBtn.x + jobsBtn.width + 2;
		cityBtn.y = jobsBtn.y;
		
		FLabel cityLabel = new FLabel("silkscreen","Station");
		cityLabel.x = -2;
		cityBtn.AddChild(cityLabel);
		cityBtn.SignalRelease += HandleStationButton;
		
		if (_trainInfo != null) {
			infoBtn = new TRButton("station_focus_traininfo_button");
			infoBtn.x = cityBtn.x + cityBtn.width + 2;
			infoBtn.y = jobsBtn.y;
			infoBtn.SignalRelease += HandleInfoButton;
			AddChild(infoBtn);
			
			FLabel info = new FLabel("silkscreen","Train");
			info.x = -2;
			infoBtn.AddChild(info);
		}
		
		AddChild(cityBtn);
		
		// A "!" badge on the station button's corner marks a pending crate offer.
		if (_crate != null)
        {
			_crateBadge = new FSprite("badge");
			_crateBadge.SetPosition(cityBtn.x + cityBtn.width / 2 - 2, cityBtn.y + cityBtn.height / 2 - 2);
			AddChild(_crateBadge);
			_crateBadgeLbl = new FLabel("silkscreen", "!");
			_crateBadgeLbl.anchorX = 0.5f;
			_crateBadgeLbl.SetPosition(_crateBadge.x - 0.5f, _crateBadge.y);
            AddChild(_crateBadgeLbl);
		}
		
		_jobsLbl = new FLabel("silkscreen","Jobs (" + _jobs.Count + ")");
		_jobsLbl.x = -2;
		
		// At 0.5 alpha the button handlers return early, because they ignore buttons whose alpha
		// is below 1.
		if (_jobs.Count == 0)
			_jobsLbl.alpha = jobsBtn.alpha = 0.5f;

		jobsBtn.AddChild(_jobsLbl);
		
		// Passes -1 and true when there is no train.
		_switcher = new TRTrainSwitcher( (_trainInfo == null)?-1:_trainInfo.trainID, _trainInfo == null);
		_switcher.y = Futile.screen.halfHeight;
		AddChild(_switcher);
		
		// With no train, any looping sound is stopped; with a train, HandleUpdate may start the
		// refuelling loop.
		if (_trainInfo == null && NBSoundManager.IsPlayingLoop())
			NBSoundManager.StopLoop();
		
		TRGame.Log("TRTutorial.ItemComplete(1)? " + TRTutorial.ItemComplete(TRTutorialStep.Step1).ToString());
		
		// Shows the first incomplete step among 1, 3, 8 and 15, first completing its lead-in step
		// if that step is the current one.
		if (!TRTutorial.ItemComplete(TRTutorialStep.Step1))
			TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step1, _switcher._listBtn.sprite.GlobalRect()) );
		else if (!TRTutorial.ItemComplete(TRTutorialStep.Step3))
		{
			if ( TRTutorial.CurrentStep() == TRTutorialStep.Step2)
				TRTutorial.Complete(TRTutorialStep.Step2);
			
			TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step3, jobsBtn.sprite.GlobalRect()) );
		}
		else if (!TRTutorial.ItemComplete(TRTutorialStep.Step8))
		{
			if ( TRTutorial.CurrentStep() == TRTutorialStep.Step7)
				TRTutorial.Complete(TRTutorialStep.Step7);
			
			TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step8, jobsBtn.sprite.GlobalRect()) );
		}
		else if (!TRTutorial.ItemComplete(TRTutorialStep.Step15))
		{
			if ( TRTutorial.CurrentStep() == TRTutorialStep.Step14)
				TRTutorial.Complete(TRTutorialStep.Step14);
			
			// Sets bux to exactly 20 rather than adding to it, grants 1100 xp, and shows step 15
			// with an empty highlight rect.
			TRPlayer.bux = 20;
			TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step15, new Rect(0,0,0,0)));
			TRPlayer.xp += 1100;
		}
    }
	
	/// <summary>
	/// The price is 400 per player level, with the level capped at TRCrateInfo.maxCrateLvl, and
	/// five times that for a special crate: at level 3 under a cap of 3 or more, that is 1,200 or
	/// 6,000 coins. HandleBuyCrateDlg works out the same figure again.
	/// </summary>
	public void HandleBuyCrate(TRButton btn)
	{
		if(_crate != null)
		{
			int costToUnlock = Mathf.Min(TRPlayer.level,TRCrateInfo.maxCrateLvl) * 400;
			
			if (_crate.jobType == TRJobType.SpecialCrate)
			{
				costToUnlock *= 5;
			}
			
			TRDialog dlg = new TRDialog("Purchase a " + ((_crate.jobType == TRJobType.SpecialCrate)?"special ":string.Empty) + "crate for " + costToUnlock.ToString("n0") +" coins?", "no,yes", false, TRDlgEffect.None);
			dlg.SignalSelection += HandleBuyCrateDlg;
			TRDialogQueue.addDialog(dlg);
		}
	}
	/// <summary>
	/// Button index 1 is "yes". If coins suffice, it adds one crate (first argument -1 for special,
	/// 1 for plain), removes the button and badge, charges the price and increments numTrips.
	/// Otherwise it offers a dialog showing the shortfall.
	/// </summary>
	public void HandleBuyCrateDlg(TRDialog dlg) {
		if (dlg.buttonIdx == 1)
		{
			int costToUnlock = Mathf.Min(TRPlayer.level,TRCrateInfo.maxCrateLvl) * 400;
			
			if (_crate.jobType == TRJobType.SpecialCrate)
			{
				costToUnlock *= 5;
			}
			
			if(TRPlayer.coins >= costToUnlock)
			{
				if (_crate.jobType == TRJobType.SpecialCrate)
				{
					TRCrates.addCrate(-1,1);
				}
				else
				{
					TRCrates.addCrate(1,1);
				}
				
				_crate = null;
				RemoveChild(_crateBtn);
				_crateBtn = null;
				RemoveChild(_crateBadgeLbl);
				_crateBadgeLbl = null;
				RemoveChild(_crateBadge);
				_crateBadge = null;
				TRPlayer.coins -= costToUnlock;
				_trainInfo.numTrips++;
			}
			else
			{
				TRDialog dlg2 = new TRDialog("You need " + (costToUnlock - TRPlayer.coins).ToString("n0") + " more coins to purchase this crate.","Get Coins,OK", false, TRDlgEffect.None);
				dlg2.SignalSelection += TRGame.getCoins;
				TRDialogQueue.addDialog(dlg2);
			}
		}
	}
	/// <summary>
	/// Answers the upgrade offer: index 1 spends TRCityInfoMenu.buxCost to add slotsUpgrade layover
	/// slots to this city, or shows the bux shortfall.
	/// </summary>
	private void HandleAddCapDlg(TRDialog dlg) {
		if (dlg.buttonIdx == 1)
		{
			if(TRPlayer.bux >= TRCityInfoMenu.buxCost)
			{
				TRPlayer.bux -= TRCityInfoMenu.buxCost;
				_city.maxLayovers += TRCityInfoMenu.slotsUpgrade;
				NBSoundManager.PlaySound("buildTrack");
				UpdateStatusLabel();
			}
			else
			{
				TRDialog dlg2 = new TRDialog("You need " + (TRCityInfoMenu.buxCost-TRPlayer.bux).ToString("n0") + " more bux to upgrade this stockyard.","Get Bux,OK", false, TRDlgEffect.None);
				dlg2.SignalSelection += TRGame.getBux;
				TRDialogQueue.addDialog(dlg2);
			}
		}
	}
	/// <summary>
	/// Button 0 of the full-stockyard dialog queues the upgrade offer that HandleAddCapDlg answers.
	/// </summary>
	private void HandleFullStockyardDlg(TRDialog dlg) {
		if (dlg.buttonIdx == 0) {	
			TRDialog dlg2 = new TRDialog("Upgrade the number of cars you can leave in this station's stockyard by " + TRCityInfoMenu.slotsUpgrade + " for " + TRCityInfoMenu.buxCost + " bux?","Cancel,Upgrade", false, TRDlgEffect.None);
			dlg2.SignalSelection += HandleAddCapDlg;
			TRDialogQueue.addDialog(dlg2);
		}
	}
	/// <summary>
	/// Refreshes the city name and the job count after layover capacity changes or a train reload.
	/// </summary>
	public void UpdateStatusLabel() {
		statusLabel.text = _city.name;
		
		if (_jobsLbl != null) {
			_jobsLbl.text = "Jobs (" + _jobs.Count + ")";
			
			if (_jobs.Count == 0)
				_jobsLbl.alpha = jobsBtn.alpha =0.5f;
		}
	}
	
	
	protected void HandleUpdate() {
		// Moves the tutorial to step 16, pointing at the map button, once no map, menu or dialog
		// is open and the player is level 2 or higher.
		if (TRTutorial.CurrentStep() != TRTutorialStep.Step16
				&& !TRTutorial.ItemComplete(TRTutorialStep.Step16)
				&& !TRGame.instance.isMapShowing()
				&& TRGame.instance.menuContainer.GetChildCount() == 0
				&& TRDialogQueue.currentDialog() == null
				&& TRPlayer.level >= 2) {
			TRTutorial.Complete(TRTutorialStep.Step15);
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step16, TRGame.instance.gameHud._mapButton.sprite.GlobalRect()));
		}
		if (_trainInfo != null)
        {
            // Starts the refuelling loop while fuel is below capacity, unless a loop is already
            // playing or the HUD close button is showing.
            if (!NBSoundManager.IsPlayingLoop() && _trainInfo.currentFuel < _trainInfo.engineInfo.fuelCapacity && !TRGame.instance.gameHud.isShowingClose())
            {
                NBSoundManager.PlayLoop("refueling");
            }
        }
        //roll bitizens
        foreach (NBBitizen b in _bitizens)
        {
            // A bystander whose destination lies past the left edge gets, with a 1 in 100 chance
            // each frame, a new destination within half a screen width of the centre.
            if (b.destX < -Futile.screen.halfWidth && RXRandom.Int() % 100 == 42)
            {
                b.destX = RXRandom.Int() % Futile.screen.halfWidth * (RXRandom.Range(0, 2) == 1?-1:1);
					
            }
        }
		
		if (_train != null) {
			float barrier = 32;
		
			// Runs only after release while velocity remains. A train shorter than the screen is
			// pulled so its front stays left of the right edge and its back right of the left
			// edge. A longer train is pulled so that neither end leaves more than a 32-unit gap.
			// Each pull closes one eighth of the distance per frame: a front at 300 with halfWidth
			// 240 moves by -7.5.
			if (!_isDragging && _dragVel != 0) {
				int _roundDir = 1;
				if (_roundDir > 0) {
					
					float trainX = _train.x;
					float trainXback = trainX - _train.trainLength*1;
					
					if ((_train.trainLength*1 < Futile.screen.width)) {
						if (trainX > Futile.screen.halfWidth) {
							// drag off screen forward
							_train.x += ((Futile.screen.halfWidth) - _train.x)/8;
						} else if (trainXback < -Futile.screen.halfWidth) {
							// keep off screen back
							_train.x += ((-Futile.screen.halfWidth + _train.trainLength*1 ) - _train.x)/8;
						}
					} else {
						if (trainXback > -Futile.screen.halfWidth + barrier) {
							// push away from left barrier
							_train.x += ((-Futile.screen.halfWidth + barrier + _train.trainLength*1) - _train.x) /8;
						} else if (trainX < Futile.screen.halfWidth - barrier) {
							// push away from right barrier
							_train.x += ((Futile.screen.halfWidth - barrier) - _train.x) / 8;
						}
					}
				} else {
					float trainX = _train.x;
					float trainXback = trainX + _train.trainLength*1 ;
					if (_train.trainLength*1 < Futile.screen.width) {
						if (trainX < -Futile.screen.halfWidth) {
							// drag off screen back
							_train.x += ((-Futile.screen.halfWidth) - _train.x)/8;
						} else if (trainXback > Futile.screen.halfWidth) {
							//keep off screen forward
							_train.x += ((Futile.screen.halfWidth - _train.trainLength*1 ) - _train.x)/8;
						}
					} else {
						if (trainX > -Futile.screen.halfWidth + barrier) {
							_train.x += ((-Futile.screen.halfWidth + barrier) - _train.x) /8;
						} else if (trainXback < Futile.screen.halfWidth - barrier) {
							_train.x += ((Futile.screen.halfWidth - barrier - _train.trainLength*1 ) - _train.x) /8;
						}
					}
				}
				
				// Velocity decays by one eighth each frame (16, then 14, then 12.25) and snaps to
				// zero below 0.001, which ends the coasting.
				_dragVel += (0 - _dragVel) / 8;
				
				
				_train.x += _dragVel;
				
				if (Mathf.Abs(_dragVel) < 0.001f)
					_dragVel = 0;
			}
		}
	}
	
	/// <summary>
	/// Adds or removes the label on every car of the current train.
	/// </summary>
	public void showCarLbl(bool show = true) {
		foreach(TRCar car in _train.cars) {
			if(show)
				car.addLbl(false);
			else
				car.remLbl();
		}
	}
	

	/// <summary>
	/// Subscribes to per-frame updates and touch input while on stage; removal unsubscribes both
	/// and sets _bitizens and _jobs to null.
	/// </summary>
	public override void HandleAddedToStage() {
		Futile.instance.SignalUpdate += HandleUpdate;
		Futile.touchManager.AddSingleTouchTarget(this);
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage() {
		TRGame.Log("TRStationPage.HandleRemovedFromStage()");
		_bitizens.Clear();
        _bitizens = null;
		_jobs.Clear();
		_jobs = null;
		Futile.instance.SignalUpdate -= HandleUpdate;
		Futile.touchManager.RemoveSingleTouchTarget(this);
		base.HandleRemovedFromStage();
	}
	
	/// <summary>
	/// Claims every touch by returning true, and zeroes the velocity so that a tap stops any
	/// coasting.
	/// </summary>
	public bool HandleSingleTouchBegan(FTouch touch) {
		// reset drag velocity
		_dragVel = 0;
		_dragLength = 0;
		_dragStart = touch.position;
		
		return true;
	}
	
	/// <summary>
	/// Ignored while departing or without a train. Each move shifts the train by the x change since
	/// the last event, and that change becomes the coasting velocity after release.
	/// </summary>
	public void HandleSingleTouchMoved(FTouch touch) {
		if (_departing || _trainInfo == null) return;
		
		_isDragging = true;
		
		// calculate drag velocity
		_dragVel = touch.position.x - _dragStart.x;
		_dragLength += System.Math.Abs(_dragVel);
		
		_train.x += _dragVel;
		
		_dragStart = touch.position;
	}
	
	/// <summary>
	/// Ending the drag leaves _dragVel in place, so HandleUpdate takes over with coasting and
	/// bounds correction.
	/// </summary>
	public void HandleSingleTouchEnded(FTouch touch) {
		_isDragging = false;
	}
	
	public void HandleSingleTouchCanceled(FTouch touch) {
		_isDragging = false;
	}
	
	/// <summary>
	/// Dimmed buttons are ignored. A broken train gets a repair dialog showing an engine picture
	/// instead of the jobs menu.
	/// </summary>
	public void HandleAddCars(TRButton btn) {
		if (btn.alpha < 1) return;
		
		if (_trainInfo != null && _trainInfo.isBroken())
		{
			TRPartsInfo info = TRParts.partsForEngineID(_train.trainInfo.engineInfo.engineID);
			
			TRDialog dlg2 = new TRDialog(
			" \n\n\n"
			+ "Your " + _trainInfo.breakdownStr() + "\n\n"
			+ "Repair using " + _trainInfo.repairCostParts().ToString("n0") +
			" parts or " + _trainInfo.repairCost().ToString("n0") + " Coins.",
				"Parts (have " + ((info == null)?0:info.count) + "),Coins", true, TRDlgEffect.Breakdown);
			dlg2.SignalSelection += HandleRepairDlg;
			// A separate engine built from the same engine ID serves only as the dialog picture,
			// drawn at quarter scale and shifted right by half its scaled length.
			TREngineInfo eInfo = new TREngineInfo(_trainInfo.engineInfo.engineID, "EF");
			TREngine engine = new TREngine(eInfo, false, -1);
			engine.addImg();
			engine.scale = 0.25f;
			engine.x = engine.engineLength / 2 * engine.scale;
			engine.y = 34;
			dlg2.AddChild(engine);
			TRDialogQueue.addDialog(dlg2);
			return;
		}
		
		// Passes the live _jobs list and this page; the menu's car signals go to the train and its
		// layover signals to this page's handlers.
		Dictionary<string, object> jobArgs = new Dictionary<string, object>();
		
		jobArgs["jobs"] = _jobs;
		
		if (_trainInfo != null)
			jobArgs["trainJobs"] = _trainInfo.jobs;
					
		jobArgs["cityID"] = _city.cityID;
		if (_trainInfo != null)
			jobArgs["trainInfo"] = _trainInfo;
		jobArgs["stationPage"] = this;
		
		TRJobsMapList menu = new TRJobsMapList(jobArgs);
		if(_train != null)
		{
			menu.SignalAddCar += _train.addCarInfo;
			menu.SignalRemCar += _train.remCarInfo;
		}
		
		menu.SignalAddLayover += HandleJobLayover;
		menu.SignalRemLayover += HandleRemJobLayover;
		TRGame.instance.menuContainer.addMenu(menu,true);
	}
	
	/// <summary>
	/// Button 0 spends one part for this engine and button 1 spends repairCost coins; when either
	/// is short, a dialog is shown instead.
	/// </summary>
	public void HandleRepairDlg(TRDialog dlg) {
		if (dlg.buttonIdx == 0) {
			TRPartsInfo info = TRParts.partsForEngineID(_trainInfo.engineInfo.engineID);
			if (info == null || info.count < 1) {
				TRDialog dlg2 = new TRDialog("You do not have any parts to repair the train.", "ok", false, TRDlgEffect.None);
				TRDialogQueue.addDialog(dlg2);
			} else {
				info.count --;
				_trainInfo.repairTrain();
				NBSoundManager.PlaySound("crafting");
			}
		} else if (dlg.buttonIdx == 1) {
			if (_trainInfo.repairCost() > TRPlayer.coins) {
				TRDialog dlg2 = new TRDialog("You do not have enough coins to repair the train.", "Get Coins,OK", false, TRDlgEffect.None);
				dlg2.SignalSelection += TRGame.getCoins;
				TRDialogQueue.addDialog(dlg2);
			} else {
				TRPlayer.coins -= _trainInfo.repairCost();
				_trainInfo.repairTrain();
				NBSoundManager.PlaySound("crafting");
			}
		}
	}
	
	/// <summary>
	/// Opens the city info menu for this city, ignoring the call if the button is dimmed.
	/// </summary>
	public void HandleStationButton(TRButton btn) {
		if (btn.alpha < 1) return;
		
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["city"] = _city;
		args["stationPage"] = this;
		
		TRCityInfoMenu menu = new TRCityInfoMenu(args);
		TRGame.instance.menuContainer.addMenu(menu,true);
	}
	
	public void HandleInfoButton(TRButton btn) {
		if (btn.alpha < 1) return;
		
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["trainInfo"] = _trainInfo;
		args["stationPage"] = this;
		
		TRTrainInfoMenu menu = new TRTrainInfoMenu(args);
		menu.SignalReloadTrain += HandleReloadTrain;
		TRGame.instance.menuContainer.addMenu(menu,true);
	}
	
	public void DoneDeparting() {
		TRGame.viewTrain(_trainInfo, false);
	}
	
	/// <summary>
	/// Opens the map for this train and wires the HUD close button to hide both the map and itself.
	/// </summary>
	public void HandleDepart(TRButton btn) {
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["trainInfo"] = _trainInfo;
		
		TRGame.instance.showMap(args);
		TRGame.instance.gameHud.SignalClose += TRGame.instance.hideMap;
		TRGame.instance.gameHud.SignalClose += TRGame.instance.gameHud.hideClose;
		TRGame.instance.gameHud.showClose();
	}
	
	/// <summary>
	/// Records a car left at this city in both the city's layovers and this page's job list, then
	/// refreshes the city's map dot.
	/// </summary>
	public void HandleJobLayover(TRJobInfo job) {
		_city.layovers.Add(job);
		_city.cityDot.updateCity(_city);
		_jobs.Add(job);
	}
	
	/// <summary>
	/// Each list is checked separately, so a job found in only one of them is still removed from
	/// it.
	/// </summary>
	public void HandleRemJobLayover(TRJobInfo job) {
		if (_city.layovers.Contains(job)) {
			_city.layovers.Remove(job);
			_city.cityDot.updateCity(_city);
		}
		
		if (_jobs.Contains(job)) {
			_jobs.Remove(job);
		}
	}
	
	/// <summary>
	/// Rebuilds the train sprite from _trainInfo at its starting position; any drag offset is lost.
	/// </summary>
	public void HandleReloadTrain(bool reload) {
		if (_trainInfo != null) {
			_trainContain.RemoveChild(_train);
			_train = null;
			_train = new TRTrain(_trainInfo);
			_train.x = Futile.screen.halfWidth - 32;
			_train.y = _trackY;
			_trainContain.AddChild(_train);
			
			UpdateStatusLabel();
			_switcher.updateName();
		}
	}
	
	/// <summary>
	/// Dialog callback that completes step 37 and points step 38 at the jobs button, unless step 38
	/// is already complete.
	/// </summary>
	public void HandleStartTut38(TRDialog dlg) {
		if (!TRTutorial.ItemComplete(TRTutorialStep.Step38)) {
			TRTutorial.Complete(TRTutorialStep.Step37);
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step38, jobsBtn.sprite.GlobalRect()));
		}
	}
}

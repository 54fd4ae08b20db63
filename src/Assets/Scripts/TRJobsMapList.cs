/*
 * Builds a station screen that pairs a list of jobs (cars) at the right edge with a mini map, so
 * the player can load cars onto a train, leave them in the city's stockyard as layovers, or take
 * them back. The constructor merges the city's jobs with the train's, sorts them, builds list
 * items that drawItem fills in, then lays out the map, bars, depart button and status label. Taps
 * go through itemTapped, which picks load, unload, layover or removal and raises the Signal
 * events, then refreshes the map, item background and status label. Dialog chains handle full
 * stockyards and capacity upgrades, and tutorial steps replace the job list and highlight
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TRJobsMapList : TRMenu, FSingleTouchableInterface
{
	/// <summary>
	/// The layout uses half of this value (120) as the width of the list column at the right screen
	/// edge.
	/// </summary>
	private static float LIST_HWIDTH = 240f; //240
	
	/// <summary>
	/// These four events are raised by itemTapped and HandleLayoverDeleteDlg. This class never
	/// changes train cars or city layovers itself; it only raises these events and updates its
	/// visuals.
	/// </summary>
	public event Action<TRJobInfo> SignalAddCar;
	public event Action<TRJobInfo> SignalRemCar;
	public event Action<TRJobInfo> SignalAddLayover;
	public event Action<TRJobInfo> SignalRemLayover;
	
	/// <summary>
	/// Raised in HandleRemovedFromStage with this instance, so subscribers can detach their
	/// handlers.
	/// </summary>
	public event Action<TRJobsMapList> SignalDeregisterSignals;
	
	/// <summary>
	/// jobs holds the merged and sorted list that is shown. jobLoaded checks trainJobs to decide
	/// whether a job is on the train.
	/// </summary>
	public List<TRJobInfo> jobs;
	public List<TRJobInfo> trainJobs;
	
	public TRTrainInfo trainInfo;
	public TRStationPage stationPage;
	public int cityID;
	
	public TRList list;
	
	/// <summary>
	/// Holds only the most recent layover badge that drawItem created.
	/// </summary>
	FSprite _layoverSprite;
	FLabel statusLabel;
	
	TRMapPage _map;
	
	FSliceSprite bottomBar;
	public TRButton departBtn;
	public float boardButtonX;
		
	public TRJobsMapList (Dictionary<string,object> args) : base(args)
	{
		if(TRPlayer.level >= 3)
			TRTips.ShowTip(TRTip.JobValues);
		if(TRPlayer.level >= 4)
			TRTips.ShowTip(TRTip.StationYard);
		
		// A new list is made, so the merging and sorting below leave the caller's list unchanged.
		jobs = new List<TRJobInfo>((List<TRJobInfo>)args["jobs"]);
		if(args.ContainsKey("trainJobs")){
			trainJobs = (List<TRJobInfo>)args["trainJobs"];
		} else {
			trainJobs = new List<TRJobInfo>();
		}
		cityID = int.Parse(args["cityID"].ToString());
		
		//MERGE/SORT JOBS//
		Dictionary<int, TRJobInfo> jobsHash = new Dictionary<int, TRJobInfo>();
		// Indexes city jobs by passSeed. If two jobs share a seed, the later one wins.
		foreach(TRJobInfo job in jobs){
			jobsHash[job.passSeed] = job;
		}
		// A train job replaces the city job with the same passSeed, so each such job appears once,
		// as the train's instance. Unmatched train jobs are appended. Example: city seeds {7,9}
		// and train seeds {9,12} give city 7, train 9, train 12 before sorting.
		foreach(TRJobInfo job in trainJobs){
			if(jobsHash.ContainsKey(job.passSeed))
				jobs.Remove(jobsHash[job.passSeed]);
			jobs.Add(job);
		}
		jobsHash.Clear();
		
		// Ordering comes from TRJobDistCompare, measured relative to this city.
		TRJobDistCompare compare = new TRJobDistCompare();
		compare.inCity = TRCities.cityWithID(cityID);
		jobs.Sort(compare);
		
		// While the early tutorial steps are incomplete, the merged list is thrown away and
		// replaced by scripted jobs: one before Step4, two before Step9.
		if(!TRTutorial.ItemComplete(TRTutorialStep.Step4)){
			jobs = new List<TRJobInfo>();
			TRJobInfo job = new TRJobInfo(5,54,52,4,TRJobType.Standard,1);
			jobs.Add(job);
		} else if(!TRTutorial.ItemComplete(TRTutorialStep.Step9)){
			jobs = new List<TRJobInfo>();
			TRJobInfo job = new TRJobInfo(5,53,52,4,TRJobType.Standard,1);
			jobs.Add(job);			
			job = new TRJobInfo(5,53,52,4,TRJobType.Standard,2);
			jobs.Add(job);
		}
			
		
		if(args.ContainsKey("trainInfo")){
			trainInfo = (TRTrainInfo)args["trainInfo"];
		}
		
		if(args.ContainsKey("stationPage")){
			stationPage = (TRStationPage)args["stationPage"];
		}
		
		//LIST//
		list = new TRList();
		list.SignalItemTap += this.itemTapped;
		list.SignalItemHold += this.itemHold;
		foreach(TRJobInfo job in jobs){
			TRListItem listItem = new TRListItem("job_list_item",job,LIST_HWIDTH);
			listItem.SignalDrawItem += drawItem;
			list.addItem(listItem);
			
			// Resets the item's first child to full horizontal scale and anchors it at its right
			// edge, matching the list's x at the screen's right edge.
			listItem.GetChildAt(0).scaleX = 1f;
			((FSprite)listItem.GetChildAt(0)).anchorX = 1;			
		}
		
		//MAP//
		Dictionary<string,object> margs = new Dictionary<string, object>();
		// With a train, the map shows that train; otherwise it centres on this city.
		if(trainInfo != null){
			margs["trainInfo"] = trainInfo;
		} else {
			margs["focusCity"] = TRCities.cityWithID(cityID);
		}
		margs["miniMode"] = true;
		
		// Centres the map in the space left of the list column. The expression reduces to
		// -LIST_HWIDTH/4, so it is -60 for any screen width; for a 480-wide screen that is the
		// middle of -240..120.
		float mapX = -Futile.screen.halfWidth/2 + (Futile.screen.halfWidth-LIST_HWIDTH/2)/2;
		float mapY = 18f;
		margs["xOffset"] = mapX;
		margs["yOffset"] = mapY;
		
		TRGame.Log("Futile.screen.halfWidth: "+ Futile.screen.halfWidth);
		TRGame.Log("LIST_HWIDTH: "+LIST_HWIDTH);
		TRGame.Log("margs.xOffset = "+margs["xOffset"]);
		
				
		// For example, 480 - 120 = 360.
		float mapWidth = Futile.screen.width - LIST_HWIDTH/2;
		TRGame.Log("mapWidth: "+mapWidth);
		margs["mapWidth"] = mapWidth;
		
		// Gives the map a back-reference to this list.
		margs["jobsList"] = this;
		
		_map = new TRMapPage(margs);
		_map.x = mapX;
		_map.y = mapY;		
		AddChild(_map);
		
		// When the map changes, the destination labels are recoloured by track membership.
		_map.SignalMapChanged += this.UpdateListFromMapChange;
		
		//BACKGROUND//
		FSprite bgSprite = new FSprite("white_pixel");
		// Black backing behind the list column. It is 2 px wider and sits 2 px past the right
		// edge, and its double screen height covers the full column.
		bgSprite.anchorX = 1;
		bgSprite.x = Futile.screen.halfWidth+2;
		bgSprite.width = LIST_HWIDTH/2+2;
		bgSprite.height = Futile.screen.height*2;
		bgSprite.color = Color.black;
		AddChild(bgSprite);		
		
		list.x = Futile.screen.halfWidth;
		AddChild(list);
		
		// A divider bar that hangs from the top edge along the list's left boundary.
		FSprite mapBar = new FSprite("mapbar");
		mapBar.anchorX = 1;
		mapBar.anchorY = 1;
		mapBar.x = list.x-LIST_HWIDTH/2;
		mapBar.y = Futile.screen.halfHeight+1;
		mapBar.height = Futile.screen.height;
		AddChild(mapBar);
		
		bottomBar = new FSliceSprite("station_focus_bottom_bg", Futile.screen.width, 28, 0, 3, 0, 3);
		bottomBar.anchorY = 0;
		bottomBar.y = -Futile.screen.halfHeight + 13f;
		AddChild(bottomBar);
		
		// The depart button exists only when a train is shown.
		if(trainInfo != null){
			departBtn = new TRButton("depart_button");
			departBtn.x = -Futile.screen.halfWidth+26;
			departBtn.y = bottomBar.y + bottomBar.height*0.5f - 6;
			departBtn.SignalRelease += HandleDepart;
			AddChild(departBtn);
		}
		
		statusLabel = new FLabel("silkscreen", String.Empty);
		AddChild(statusLabel);
		statusLabel.y = bottomBar.y + bottomBar.height/2 - 1;
		statusLabel.anchorX = 0;
		statusLabel.x = -Futile.screen.halfWidth+48;
		UpdateStatusLabel();
		
		// Keeps list items above the HUD and bottom bar. HandleSingleTouchBegan uses the same
		// combined height.
		list.marginBottom = TRGame.instance.gameHud.bottomHeight + bottomBar.height;
		
		TRGame.instance.gameHud.showClose();
	}
	
	#region LAYOVERS AND FULL MSGS
	/// <summary>
	/// Button index 1 is "Remove". The item is tagged "limbo", which itemTapped checks when there
	/// is no train.
	/// </summary>
	public void HandleLayoverDeleteDlg(TRDialog dlg){
		if(dlg.buttonIdx == 1){
			TRListItem item = (TRListItem)dlg.data;
			TRJobInfo job = (TRJobInfo)item.itemObj;
			if(SignalRemCar != null && trainInfo != null)
				SignalRemCar(job);
			if(SignalRemLayover != null)
				SignalRemLayover(job);
			
			item.data = "limbo";
			TRCity city = TRCities.cityWithID(cityID);
			city.cityDot.updateCity(city);
			
			// Drops the last child, which is the layover badge that drawItem or itemTapped
			// appended last.
			item.RemoveChild(item.GetChildAt(item.GetChildCount()-1));
			UpdateStatusLabel();
			list.removeItem(item);
		}
	}
	 
	/// <summary>
	/// Index 1 is "Upgrade". On a shortfall the message shows the difference; for example, cost 500
	/// with 320 bux reads "You need 180 more bux".
	/// </summary>
	void HandleAddCapDlg(TRDialog dlg){
		if(dlg.buttonIdx == 1){
			if(TRPlayer.bux >= TRCityInfoMenu.buxCost){
				TRPlayer.bux -= TRCityInfoMenu.buxCost;
				TRCities.cityWithID(cityID).maxLayovers += TRCityInfoMenu.slotsUpgrade;
				NBSoundManager.PlaySound("buildTrack");
				UpdateStatusLabel();
			} else {
				TRDialog newdlg = new TRDialog("You need " + (TRCityInfoMenu.buxCost-TRPlayer.bux).ToString("n0") + " more bux to upgrade this stockyard.", "Get Bux,OK");
				newdlg.SignalSelection += TRGame.getBux;
				TRDialogQueue.addDialog(newdlg);
			}
		}
	}
	
	/// <summary>
	/// Here index 0 is "Upgrade", because layoversFullError lists it first. It opens a confirmation
	/// dialog in which "Upgrade" is index 1.
	/// </summary>
	void HandleFullStockyardDlg(TRDialog dlg){
		if(dlg.buttonIdx == 0){
			TRDialog newdlg = new TRDialog("Upgrade the number of cars you can leave in this station's stockyard by " + TRCityInfoMenu.slotsUpgrade + " for " + TRCityInfoMenu.buxCost + " bux?", "Cancel,Upgrade");
			newdlg.SignalSelection += HandleAddCapDlg;
			TRDialogQueue.addDialog(newdlg);
		}
	}
	
	void layoversFullError(){
		TRDialog newdlg = new TRDialog("The stockyard in " + TRCities.cityWithID(cityID).name + " doesn't have enough space for this many cars!", "Upgrade,Continue");
		newdlg.SignalSelection += HandleFullStockyardDlg;
		TRDialogQueue.addDialog(newdlg);
	}
	#endregion
	
	#region TOUCH HANDLING
	/// <summary>
	/// Tutorial steps advance first. After that a tap is handled in this order: the layover close
	/// zone, unloading a loaded job, loading onto the train, and restoring a limbo layover.
	/// </summary>
	public void itemTapped(TRListItem listItem, Vector2 tapPos){
		
		if(!TRTutorial.ItemComplete(TRTutorialStep.Step5)){
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step4)
				TRTutorial.Complete(TRTutorialStep.Step4);
			
			_map.scaleMap(1f);
			TRCityDot dot = _map.cityDotForCityID(52);
			dot.SignalSelect += HandleTutorialSelect;
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step5, dot.GlobalRect()));
		} else if(!TRTutorial.ItemComplete(TRTutorialStep.Step9)){
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step9)
				TRTutorial.Complete(TRTutorialStep.Step9);
			
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step10, list.itemAtIndex(1).GlobalRect()));
		} else if(!TRTutorial.ItemComplete(TRTutorialStep.Step10)){
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step10)
				TRTutorial.Complete(TRTutorialStep.Step10);
			
			_map.scaleMap(1f);
			TRCityDot dot = _map.cityDotForCityID(52);
			dot.SignalSelect += HandleTutorialSelect;
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step11, dot.GlobalRect()));
		} 
		
		TRJobInfo job = (TRJobInfo)listItem.itemObj;
		TRCity c = TRCities.cityWithID(cityID);
		
		TRGame.Log("tapPos: "+tapPos.ToString());
		// The close zone is the upper part of the item, left of minus a quarter of its width. For
		// a 240-wide item that means x < -60 and y > 0. It applies only to layover jobs not in
		// limbo.
		if(jobLayover(job) && listItem.data == null && tapPos.x < -listItem.itemRect.width/4 && tapPos.y > 0){
			TRGame.Log("Layover Close Tap");
			TRDialog newdlg = new TRDialog("Remove this car from storage in the Railyard?", "Cancel,Remove");
			newdlg.data = listItem;
			newdlg.SignalSelection += HandleLayoverDeleteDlg;
			TRDialogQueue.addDialog(newdlg);
			return;
		}
		
		bool loaded = jobLoaded(job);
		if(loaded){
			// A job that started elsewhere needs free stockyard slots. Example: maxLayovers 10,
			// layoverCount 8, numCars 3 gives 3 > 2, so the error dialog shows and nothing
			// changes.
			if(job.startCityID != cityID && job.numCars > c.maxLayovers - c.layoverCount()){
				layoversFullError();
				return;
			}
			
			if(SignalRemCar != null && trainInfo != null)
				SignalRemCar(job);
			// Jobs that started in this city are only unloaded, not stored as layovers.
			if(job.startCityID != cityID && SignalAddLayover != null){
				SignalAddLayover(job);
				FSprite sprite = new FSprite("layover");
				sprite.y = listItem.itemRect.height/2 - sprite.height/2 - 2;
				sprite.anchorX = 0f;
				sprite.x = -120;
				listItem.AddChild(sprite);
			}
		} else if(trainInfo != null){
			// Example: carCount 6, maxCars 8, numCars 3 gives 9 > 8, so the item flashes its error
			// background and nothing is loaded.
			if(trainInfo.full() || trainInfo.carCount() + job.numCars > trainInfo.maxCars()){
				listItem.triggerError();
				return;
			}
			
			if(SignalAddCar != null)
				SignalAddCar((TRJobInfo)listItem.itemObj);
			// Loading a stored car takes it out of the stockyard and removes its badge.
			if(jobLayover(job) && SignalRemLayover != null){
				SignalRemLayover(job);
				listItem.RemoveChild(listItem.GetChildAt(listItem.GetChildCount()-1)); //chop off the "layover" sprite that should be the last child
			}
		} else if(listItem.data != null && listItem.data.ToString() == "limbo"){
			SignalAddLayover(job);
			FSprite sprite = new FSprite("layover");
			sprite.y = listItem.itemRect.height/2 - sprite.height/2 - 2;
			sprite.anchorX = 0f;
			sprite.x = -120;
			listItem.AddChild(sprite);
			listItem.data = null;
		}
		
		// loaded was read before the events fired. A car that was on the train and is now off gets
		// the plain background; a newly loaded one gets "job_list_item2".
		if(trainInfo != null){
			_map.updateWithJobs(trainInfo.jobs);
			listItem.swapBg(!loaded ? "job_list_item2" : "job_list_item");
		}
		
		UpdateStatusLabel(); // more cars etc.
	}
	
	public void boardTapped(TRButton boardBtn){
	}
	
	public void itemHold(TRListItem listItem){
		
	}
	
	#endregion
	
	#region CUSTOM UI STUFF
	
	/// <summary>
	/// Adds the item's children in a fixed order. UpdateListFromMapChange casts child 4 to the city
	/// label, so adding children before it breaks that.
	/// </summary>
	public void drawItem(TRListItem listItem){
		TRJobInfo job = (TRJobInfo)listItem.itemObj;

        listItem.addErrorBG("job_list_item3");
		
		// Loaded jobs start with the same background that itemTapped gives on loading.
		bool swap = trainInfo!=null && jobLoaded(job);
		if(swap) listItem.swapBg("job_list_item2");
		
		TRCar carImage = new TRCar(job);
		carImage.addImg();
		carImage.scale = 0.25f;
		carImage.x = -LIST_HWIDTH/2 + carImage.wheels.width*carImage.scale + 8;
		carImage.y = -listItem.itemRect.height/4;
		listItem.AddChild(carImage);
		
		FLabel label = new FLabel("silkscreen",job.numCars.ToString() + "x " + job.name);
		if(job.jobType == TRJobType.Crate || job.jobType == TRJobType.SpecialCrate){
			label.color = Color.yellow;
		} else if(TREvents.IsEventJob(job)){
			label.color = TREvents.eColor;
		} else if(job.jobType == TRJobType.VIP){
			// Green brightness falls 0.15 per step below a modifier of 4. Example: 4 gives 1.0 and
			// 2 gives 0.7.
			label.color = new Color(0, 1f-(4f-job.valueModifier)*0.15f, 0);
		} else {
			// The same scale in grey. Example: a modifier of 1 gives 0.55.
			float c = 1f-(4f-job.valueModifier)*0.15f;
			label.color = new Color(c, c, c);
		}
		label.anchorX = 0;
		label.x = carImage.x + 10;
		label.y = 8.5f;
		listItem.AddChild(label);
		
		FLabel cityLbl = new FLabel("silkscreen", TRCities.cityWithID(job.endCityID).name);
		// The destination is drawn in the train's colour when it lies on that train's track.
		cityLbl.color = (trainInfo != null && TRTracks.cityOnRRTrack(job.endCityID, trainInfo.trainID)) ? trainInfo.trainColor : Color.white; 
		cityLbl.anchorX = 0;
		cityLbl.anchorY = 0;
		cityLbl.x = label.x;
		cityLbl.y = label.y - 12.5f;
		listItem.AddChild(cityLbl);
		
		
		FSprite coinSprite = new FSprite(job.jobType == TRJobType.VIP ? "bux_single" : "coin");
		coinSprite.anchorX = 0;
		coinSprite.anchorY = 0.5f;
		coinSprite.y = cityLbl.y - 12 + coinSprite.height + (job.jobType == TRJobType.VIP ? 2: 0);
		coinSprite.x = cityLbl.x+12; //compensate for half as wide coin
		listItem.AddChild(coinSprite);
		
		//cheap hack, make stacks of coins or bux to show bonus
		for(int i=0; i<job.valueModifier-1; i++){
			FSprite stackCoin = new FSprite(job.jobType == TRJobType.VIP ? "bux_single" : "coin");
			stackCoin.SetAnchor(coinSprite.anchorX, coinSprite.anchorY);
			stackCoin.SetPosition(coinSprite.x - (i+1)*3, coinSprite.y);
			listItem.AddChild(stackCoin);
		}
		
		FLabel rewardLbl = new FLabel("silkscreen", TRUtils.jobReward(job).ToString("N0"));
		if(job.jobType == TRJobType.VIP){
			rewardLbl.color = Color.green;
		}
		if(job.jobType == TRJobType.Crate || job.jobType == TRJobType.SpecialCrate){ //hide coins and cost for crates
			rewardLbl.isVisible = false;
			coinSprite.isVisible = false;
		}
		rewardLbl.anchorX = 0;
		rewardLbl.anchorY = 0;
		rewardLbl.x = coinSprite.x + coinSprite.width;
		rewardLbl.y = cityLbl.y - 8;
		listItem.AddChild(rewardLbl);
		
		// The badge is the item's last child, which the removal code depends on.
		if(jobLayover(job)){
			_layoverSprite = new FSprite("layover");
			_layoverSprite.y = listItem.itemRect.height/2 - _layoverSprite.height/2 - 2;
			_layoverSprite.anchorX = 0f;
			_layoverSprite.x = -120;
			listItem.AddChild(_layoverSprite);
		}
	}
	
	///////////////////
	//MAP STUFF
	///////////////////
	
	public void UpdateListFromMapChange(){
		TRGame.Log("UpdatingListFromMapChange()");
		// Repeats drawItem's colour rule on child 4 of every item.
		for(var i=0; i<list.itemCount(); i++){
			TRListItem listItem = list.itemAtIndex(i);
			TRJobInfo job = (TRJobInfo)listItem.itemObj;
			FLabel cityLbl = (FLabel)listItem.GetChildAt(4);
			cityLbl.color = (trainInfo != null && TRTracks.cityOnRRTrack(job.endCityID, trainInfo.trainID)) ? trainInfo.trainColor : Color.white;
		}
	}
	
	#endregion
	
	#region TUTORIAL INTERFACE
	/// <summary>
	/// Subscribed to city 52's dot in itemTapped, and unsubscribed here once it fires.
	/// </summary>
	public void HandleTutorialSelect(){
		
		if(!TRTutorial.ItemComplete(TRTutorialStep.Step6)){
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step5)
				TRTutorial.Complete(TRTutorialStep.Step5);
			
			_map.scaleMap(1f);
			TRCityDot dot = _map.cityDotForCityID(52);
			dot.SignalSelect -= HandleTutorialSelect;
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step6, departBtn.sprite.GlobalRect()));
		} else if(!TRTutorial.ItemComplete(TRTutorialStep.Step12)){
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step11)
				TRTutorial.Complete(TRTutorialStep.Step11);
			
			_map.scaleMap(1f);
			TRCityDot dot = _map.cityDotForCityID(52);
			dot.SignalSelect -= HandleTutorialSelect;
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step12, departBtn.sprite.GlobalRect()));
		}
	}
	#endregion
	
	#region HELPERS
	
	/// <summary>
	/// Always false without a train. It compares field by field through jobsMatch rather than by
	/// reference, so a city copy of a train job still counts.
	/// </summary>
	public bool jobLoaded(TRJobInfo job){
		if(trainInfo == null) return false;
		
		foreach(TRJobInfo loadedJob in trainJobs)
			if(jobsMatch(job,loadedJob))
				return true;
		
		return false;
	}
	
	public bool jobLayover(TRJobInfo job){
		if(TRCities.cityWithID(cityID).layovers.Contains(job))
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Two jobs match when car, start city, end city and passSeed are all equal.
	/// </summary>
	bool jobsMatch(TRJobInfo job1, TRJobInfo job2){
		if(job1.carID == job2.carID
		   && job1.startCityID == job2.startCityID
		   && job1.endCityID == job2.endCityID
		   && job1.passSeed == job2.passSeed )
			return true;
		return false;
	}
	#endregion
	
	/// <summary>
	/// The first line shows stockyard usage. With a train, a second line adds train capacity and,
	/// once a trip is set, its time and speed. It then also refreshes the current page, cast to
	/// TRStationPage.
	/// </summary>
	public void UpdateStatusLabel(){
		TRCity c = TRCities.cityWithID(cityID);
		string status = c.name + " YARD: " + c.layoverCount() + "/" + c.maxLayovers + " cars\n";
		
		if(trainInfo != null){
			status = status + trainInfo.name + ": " + trainInfo.carCount() + "/" + trainInfo.maxCars() + " cars";
			
			// The remaining time is truncated to whole seconds and shown only when positive.
			int t = (int)_map._departTrip.secondsLeft();
			TRGame.Log("Sec left: "+t);
			if(t > 0)
				status = status + ", " + NBUtils.secondsToString(t)+ " @ " + trainInfo.trainSpeedMPH();
		}
		statusLabel.text = status;
		
		((TRStationPage)TRGame.instance.CurrentPage()).UpdateStatusLabel();
	
	}
	
	/// <summary>
	/// Index 1 is "Depart".
	/// </summary>
	void ConfirmBrokenDepart(TRDialog dlg){
		if(dlg.buttonIdx == 1){
			Depart();
			TRGame.instance.HandleTrainUpdates();
		}
	}
	
	/// <summary>
	/// A trip distance of 0 means no destination has been picked on the map yet.
	/// </summary>
	public void HandleDepart(TRButton btn){
		if(_map._departTrip.distance == 0)
			TRDialogQueue.addDialog(new TRDialog("Please select a destination to travel to on the map.", "Continue"));
		else if(trainInfo.isBroken()){
			TRDialog dlg = new TRDialog("Are you sure you want to depart with a broken train? Speed will be reduced.", "Cancel,Depart");
			dlg.data = btn;
			dlg.SignalSelection += ConfirmBrokenDepart;
			TRDialogQueue.addDialog(dlg);
		} else {
			Depart();
			TRGame.instance.HandleTrainUpdates();
		}
	}
	
	/// <summary>
	/// The map starts the trip, the HUD closes this screen, and then the train view opens.
	/// </summary>
	void Depart(){
		_map.HandleDepart(null);
		TRGame.instance.gameHud.HandleCloseButton(null);
		TRGame.viewTrain(trainInfo,false);
	}
	
	//TOUCH HANDLING FROM TRMENU   TRMENU IS NOT A TRLIST!
	public override void HandleAddedToStage(){
		TRGame.Log ("Adding single touch target: TRJobsMapList");
		Futile.touchManager.AddSingleTouchTarget(this);
		base.HandleAddedToStage ();
		
		if(!TRTutorial.ItemComplete(TRTutorialStep.Step4)){
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step3)
				TRTutorial.Complete(TRTutorialStep.Step3);
			
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step4, list.itemAtIndex(0).GlobalRect()));
		} else if(!TRTutorial.ItemComplete(TRTutorialStep.Step9)){
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step8)
				TRTutorial.Complete(TRTutorialStep.Step8);
			
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step9, list.itemAtIndex(0).GlobalRect()));
		} else if(TRTutorial.ItemComplete(TRTutorialStep.Step37) && !TRTutorial.ItemComplete(TRTutorialStep.Step39)){
			TRTutorial.Complete(TRTutorialStep.Step38);
			_map.scaleMap(1f);
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step39, _map.cityDotForCityID(54).GlobalRect()));
		}
	}
	
	/// <summary>
	/// Realigns the station's train cars in case they moved here, drops the page and map
	/// references, and releases the touch target before the deregister event fires.
	/// </summary>
	public override void HandleRemovedFromStage(){
		TRGame.Log("TRJobsMapList RemovedFromStage()!");
		
		//since we may have moved the cars around while in this display, realign them (just in case)
		if(stationPage._train != null)
			stationPage._train.realignCars();
		
		stationPage = null;
		
		_map = null;
		
		Futile.touchManager.RemoveSingleTouchTarget(this);
		if(SignalDeregisterSignals != null)
			SignalDeregisterSignals(this);
		
		base.HandleRemovedFromStage();
	}
	
	/// <summary>
	/// Claims a touch only inside the bottom band. Example: halfHeight 160, bottomHeight 40 and a
	/// 28 px bar claim y &lt; -92.
	/// </summary>
	public override bool HandleSingleTouchBegan(FTouch touch){
		TRGame.Log("TouchBegan");
				
		if(touch.position.y < (-Futile.screen.halfHeight + TRGame.instance.gameHud.bottomHeight+bottomBar.height)){
			return true;
		}
		
		return false;
	}
	
	public override void HandleSingleTouchMoved(FTouch touch){}
	public override void HandleSingleTouchEnded(FTouch touch){}
	
}

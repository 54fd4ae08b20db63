/*
 * Builds a full-screen menu that lists the player's trains, with arrived trains first and en-route
 * trains by arrival time. Each list item is filled in lazily by drawItem, which then unsubscribes
 * itself. Once on stage, HandleUpdate calls updateItem about once a second. updateItem finds the
 * status sprite and the ETA label by child index, so it depends on the order in which drawItem
 * adds children. Tapping an item opens that train and clears the menu container.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TRTrainsList: TRMenu
{
	TRList _list;
	float lastUpdate;
	FSliceSprite _titleBar;
	
	public TRTrainsList (Dictionary<string,object> args) : base(args)
	{
		FSprite bgSprite = new FSprite("white_pixel");
		
		// Make this bgsprite double screen size so it covers the whole screen
		bgSprite.width = Futile.screen.width * 2f;
		bgSprite.height = Futile.screen.height * 2f;
		
		bgSprite.color = Color.black;
		AddChild(bgSprite);

		// Add our list
		// ------------
		_list = new TRList();
		AddChild(_list);
		
		// See if we have a title
		// ----------------------
		if (args.ContainsKey("title")) {
			// Create the titlebar (with title)
			_titleBar = new FSliceSprite("title_bar", Futile.screen.width, 14, 0f, 1f, 0f, 1f);
			_titleBar.anchorY = 1f;
			_titleBar.y = Futile.screen.halfHeight;
			AddChild(_titleBar);
			// Pushes the list down so its first item starts below the title bar.
			_list.marginTop = _titleBar.height;
			
			FLabel lbl = new FLabel("silkscreen", args["title"].ToString());
			lbl.y = Futile.screen.halfHeight - 7f;
			lbl.color = new Color(69f / 255f, 56f / 255f, 34f / 255f);
			AddChild(lbl);
		}
				
		// -----------
		// Train list
		// -----------
		List<TRTrainInfo> trains = TRPlayer.trains;
		
		// This chunk here sorts the trains so the arrived ones are shown first
		foreach(TRTrainInfo tr in trains) {
			// Refreshes each trip before the sort reads trip.complete and trip.endTime.
			tr.trip.updateEndTime();
			tr.trip.checkComplete();
			
			if (tr.trip.complete) {
				// Arrived trains get tiny tick counts near DateTime's minimum, so they sort before
				// any real end time. A partly fueled train with capacity 500 and fuel 300 gets 200
				// ticks. A full train with ID 5 gets 99994 ticks. So trains still fueling come
				// before full ones, and full trains with higher IDs come first.
				if (tr.currentFuel == tr.engineInfo.fuelCapacity)
					tr.sortTime = new DateTime(99999 - tr.trainID);
				else
					tr.sortTime = new DateTime(tr.engineInfo.fuelCapacity- tr.currentFuel);
			} else {
				tr.sortTime = tr.trip.endTime;
			}
		}
		// OrderBy sorts ascending and is stable, so trains with equal sortTime keep their order
		// from TRPlayer.trains.
		var result = trains.OrderBy(element => element.sortTime);
		
		// Add the train items
		foreach (TRTrainInfo ti in result) {
			TRListItem listItem = new TRListItem("passenger_list_item", ti);
			listItem.SignalDrawItem += drawItem;
			_list.addItem(listItem);
		}
		
		_list.SignalItemTap += itemClicked;
		
		// Keeps the last items from being hidden under the game HUD's bottom bar.
		_list.marginBottom = TRGame.instance.gameHud.bottomHeight;
	}
	
	// Update the time shown on the item
	public void updateItem(TRListItem listItem) {
		var train = (TRTrainInfo)listItem.itemObj;
		string endTimes = TRCities.cityWithID(train.trip.endCityID).name;
		
		// --------------
		// Show fuel, or ETA
		// --------------
		if (train.trip.complete) {
			endTimes = endTimes + ": " + train.currentFuel.ToString("n0") + "/" + train.engineInfo.fuelCapacity.ToString("n0") + " f";
		} else {
			endTimes = endTimes + ": " +  NBUtils.secondsToString((int)(train.trip.endTime.Subtract(DateTime.Now).TotalSeconds));
		}
		// The ETA or fuel label is the last child drawItem adds, so it is read from the end of the
		// child list.
		FLabel lbl = (FLabel)listItem.GetChildAt(listItem.GetChildCount() - 1);
		lbl.text = endTimes;
		
		// ---------------
		// Check status
		// ---------------
		string statusType = "list_fueled";
		if (train.isBroken()) {
			statusType = "list_broken";
		} else if (train.trip.complete) {
			if (train.currentFuel < train.engineInfo.fuelCapacity) { // Train has arrived at station, needs fuel
				statusType = "list_fueling";
			}			
		} else {
			statusType = "list_enroute";
		}
		
		FSprite sprite = (FSprite)listItem.GetChildAt(2);
		sprite.SetElementByName(statusType);
		FNode eng = (FNode)listItem.GetChildAt(1);
		// Recentres the sprite after the element swap, since the new image's width may differ from
		// the old one.
		sprite.SetPosition(eng.x + 10f + sprite.width / 2f, 0f);
	}
	
	public void drawItem(TRListItem listItem) {
		TRTrainInfo tr = (TRTrainInfo)listItem.itemObj;
		TREngineInfo ei = tr.engineInfo;
		
		// Add engine
		TREngine engine = new TREngine(ei, false, -1);
		engine.addImg();
		engine.scale = 0.25f;
		TRGame.Log("drawing list item: " + ei.engineID);
		engine.y = -6f;
		// Places the engine 70 units in from the item's left edge. For an item 300 wide: -150 + 70
		// = -80.
		engine.x = -listItem.itemRect.width /2 + 70;
		listItem.AddChild(engine);
		
		// Add truck/or whatever icon
		string statusType = "list_fueled";
		if (tr.isBroken()) {
			statusType = "list_broken";
		} else if (tr.trip.complete) {
			if (tr.currentFuel < ei.fuelCapacity) { // Train has arrived at station, needs fuel
				statusType = "list_fueling";
			}			
		} else {
			statusType = "list_enroute";
		}
		
		FSprite sprite = new FSprite(statusType);
		sprite.SetPosition(engine.x + 10f + sprite.width / 2f, 0f);
		listItem.AddChild(sprite);
		
		// ------------------
		// Add train name
		// -----------------
		FLabel trainName = new FLabel("silkscreen", tr.name);
		trainName.color = tr.trainColor;
		trainName.anchorX = 0.0f;
		// The name is left-anchored 36 units right of the engine's position.
		trainName.x = engine.x + 36;
		trainName.y = 5f;
		listItem.AddChild(trainName);
		
		// ----------------------
		// Add bullet and city
		// ----------------------
		FSprite city = new FSprite("citydot");
		listItem.AddChild(city);
		city.anchorX = 0f;
		city.SetPosition(trainName.x + 3, -3);
		
		string endTimes = TRCities.cityWithID(tr.trip.endCityID).name;
		
		// ------------------------------------
		// Show fuel if we're at the station
		// ------------------------------------
		if (tr.trip.complete) {
			endTimes = endTimes + ": " + tr.currentFuel.ToString("n0") + "/" + ei.fuelCapacity.ToString("n0") + " f";
		} else {
			endTimes = endTimes + ": " + NBUtils.secondsToString((int)(tr.trip.endTime.Subtract(DateTime.Now).TotalSeconds));
		}
		
		FLabel endTimeText = new FLabel("silkscreen", endTimes);
		endTimeText.anchorX = 0f;
		// The label starts at the city dot's right edge; the dot is left-anchored, so x + width is
		// its right edge.
		endTimeText.x = city.x + city.width;
		endTimeText.y = -3f;
		
		listItem.AddChild(endTimeText);
		// Unsubscribing means a later SignalDrawItem on this item does not add a second set of
		// children.
		listItem.SignalDrawItem -= drawItem;
	}
	
	#region Events
	// This is when we tap a train item 
	public void itemClicked(TRListItem item, Vector2 tapPos) {
		TRTrainInfo tr = (TRTrainInfo)item.itemObj;
		TRGame.viewTrain(tr.trainID);

		// Remove this menu so it doesnt come back
		// --------------------------------------
		TRGame.instance.menuContainer.RemoveAllChildren();
		// Hides the HUD's close control once the menu is gone.
		TRGame.instance.gameHud.hideClose(null);
	}
	#endregion
	
	#region Futile Overrides
	public override void HandleAddedToStage ()
	{
		Futile.instance.SignalUpdate += HandleUpdate;  // Periodically update time text
		
		base.HandleAddedToStage ();
		
		// Check for first time
		if (!TRTutorial.ItemComplete(TRTutorialStep.Step2)) {
			if (TRTutorial.CurrentStep() == TRTutorialStep.Step1)
				TRTutorial.Complete(TRTutorialStep.Step1);
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step2, _list.itemAtIndex(0).GlobalRect()));
		}
	}
	// -----------------------------------------------------------------------
	// Cleanup
	// -----------------------------------------------------------------------	
	public override void HandleRemovedFromStage ()
	{
		// Unhooks the update handler so the removed menu stops refreshing its items.
		Futile.instance.SignalUpdate -= HandleUpdate;
		
		base.HandleRemovedFromStage ();
	}
	
	// -----------------------------------------------------------------------
	// Periodically update info about the trip, eg: ETA
	// -----------------------------------------------------------------------
	public void HandleUpdate() {
		// Throttles refreshes to just over once a second. lastUpdate starts at 0, so the first
		// refresh happens once Time.time passes 1.
		if (Time.time - lastUpdate > 1f) {
			lastUpdate = Time.time;

			for(int i = 0; i < _list.itemCount(); i++) {
				updateItem(_list.itemAtIndex(i));
			}
		}
	}
	#endregion
}

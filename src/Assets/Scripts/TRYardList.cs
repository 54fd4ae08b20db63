using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Full-screen list of yard parts with a count above 0. Optional args are craftMenu, typeFilter,
/// excludeEngineID, title and bottomHeight. A tap on a known part raises SignalYardPick.
/// </summary>
public class TRYardList: TRMenu
{
	TRList _list;
	float _bottomHeight;
	TRCraftMenu _craftMenu;	
	TRYardType _typeFilter;
	int _excludeEngineID;	// This engine we dont show in the list
	FSliceSprite _titleBar;
	
	public TRYardList (Dictionary<string,object> args) : base(args)
	{
		_typeFilter = TRYardType.none;
		_excludeEngineID = -1;
		
		if (args.ContainsKey("craftMenu"))
			_craftMenu = (TRCraftMenu)args["craftMenu"];
		if (args.ContainsKey("typeFilter"))
			_typeFilter = (TRYardType)args["typeFilter"];
		if (args.ContainsKey("excludeEngineID"))
			_excludeEngineID = (int)args["excludeEngineID"];
		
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
			// Items start below the title bar.
			_list.marginTop = _titleBar.height;
			
			FLabel lbl = new FLabel("silkscreen", args["title"].ToString());
			// Centres the label on the 14-pixel-high bar.
			lbl.y = Futile.screen.halfHeight - 7f;
			lbl.color = new Color(69f / 255f, 56f / 255f, 34f / 255f);
			AddChild(lbl);
		}
		
		
		
		
		// -----------
		// Yard list
		// -----------
		List<TRYardInfo> items = TRYard.items;
		
		// Add the train items
		foreach (TRYardInfo yi in items) {
			
			// Only show items that are greater than 0
			if (yi.count > 0) {
				
				// Filter by type if we are told to
				if (_typeFilter == TRYardType.none ||
					_typeFilter == yi.partType) {
					
					// Finally, remove the exclude engine
					if (yi.engineID != _excludeEngineID) {
				
						TRListItem listItem = new TRListItem("passenger_list_item", yi);
						listItem.SignalDrawItem += drawItem;
						// drawItem unsubscribes itself once it has built the row, so a row is
						// built only once.
						_list.addItem(listItem);
					}
				}
			}
		}
		
		_list.SignalItemTap += itemClicked;
		
		_list.marginBottom =  TRGame.instance.gameHud.bottomHeight;
		
		// If we are told to have an extra bottom height - do it
		// -----------------------------------------------------
		if (args.ContainsKey("bottomHeight")) {
			_list.marginBottom += (float)args["bottomHeight"];
		}
			
		// Kept so Reload can give the rebuilt list the same bottom margin.
		_bottomHeight = _list.marginBottom;
		// Show empty yard if nothing 
		// ---------------------------
		if (_list.itemCount() == 0) {
			FLabel lbl = new FLabel("silkscreen", "Your yard is empty, craft together\nparts to make new engine cars!");
			lbl.color = Color.white.CloneWithNewAlpha(0.7f);
			// Centres the message in the space above the bottom margin.
			lbl.y += _bottomHeight / 2;
			AddChild(lbl);
		}
		
		// Each tutorial step marks the one before it done, then points at the close button or at
		// the first row.
		if (!TRTutorial.ItemComplete(TRTutorialStep.Step30)) {
			TRTutorial.Complete(TRTutorialStep.Step29);
			
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step30, TRGame.instance.gameHud._closeButton.sprite.GlobalRect()));
		} else if (!TRTutorial.ItemComplete(TRTutorialStep.Step33)) {
			TRTutorial.Complete(TRTutorialStep.Step32);
			
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step33, _list.itemAtIndex(0).GlobalRect()));
		}
	}
	public event Action<TRYardInfo> SignalYardPick;

	public void drawItem(TRListItem listItem) {
		TRYardInfo yi = (TRYardInfo)listItem.itemObj;
		// "E" and "F" pick the engine or the fuel car data for the same id.
		TREngineInfo ei = new TREngineInfo(yi.engineID, yi.partType == TRYardType.engine ? "E" : "F");
		// A null name means the id has no data; the row gets only a placeholder label and no
		// buttons.
		if (ei.name == null) {
			FLabel lbl = new FLabel("silkscreen", "Unknown " + (yi.partType == TRYardType.engine ? "Engine" : "Fuel Car"));
			listItem.AddChild(lbl);
			return;
		}
		
		// -------------------------------
		// Sell Button
		// -------------------------------
		TRButton sellButton = new TRButton("sell_button");
		// Positioned even when not added, because the info button and the engine are laid out from
		// its x and width.
		sellButton.x = -listItem.itemRect.width/2 + sellButton.width/2 + 4;
		// Only show the sell button on the Yard list template - not inside craft!
		if (_typeFilter == TRYardType.none) {
			listItem.AddChild(sellButton);
			sellButton.SignalPress += HandleSellItem;
		}
		
		// -------------------------------
		// Info Button
		// -------------------------------
		TRButton infoButton = new TRButton("info_button");
		// The info handler reads a list item from data, and the sell handler reads a yard item;
		// the casts depend on this.
		infoButton.data = listItem;
		infoButton.x = sellButton.x + sellButton.width + 6;
		listItem.AddChild(infoButton);
		infoButton.SignalPress += HandleInfoButton;
		
		// Add engine
		TREngine engine = new TREngine(ei, false, -1);
		engine.addImg();
		engine.scale = 0.25f;
		TRGame.Log("drawing list item: " + ei.engineID);
		engine.y = -6f;
		engine.x = infoButton.x + 52;
		listItem.AddChild(engine);
		
		// We save the yard item here for reference
		sellButton.data = yi;
		
		// Add name
		// -----------------
		FLabel engineName = new FLabel("silkscreen", (ei.name + (yi.partType == TRYardType.engine ? " Engine" : " Fuelcar")));
		engineName.anchorX = 0.0f;
		engineName.x = engine.x + 6;
		engineName.y = 5f;
		listItem.AddChild(engineName);
		
		FLabel engineCount = new FLabel("silkscreen", "x " + (yi.count.ToString("n0")));
		engineCount.anchorX = 0f;
		engineCount.x = engineName.x;
		engineCount.y = -3f;
		listItem.AddChild(engineCount);
		
		listItem.SignalDrawItem -= drawItem;
	}
	
	// Reload the list. Useful is we add or remove tenders etc
	private void Reload() {
		// Keeps the scroll position across the rebuild.
		float listY = _list.y;
		
		RemoveChild(_list);
		_list = null;
		_list = new TRList();
		AddChild(_list);
		
		
		// -----------
		// Yard list
		// -----------
		List<TRYardInfo> items = TRYard.items;
		
		// Add the train items
		foreach (TRYardInfo yi in items) {
			
			// Only show items that are greater than 0
			if (yi.count > 0) {
				TRListItem listItem = new TRListItem("passenger_list_item", yi);
				listItem.SignalDrawItem += drawItem;
				_list.addItem(listItem);
			}
		}
		
		_list.SignalItemTap += itemClicked;
		
		_list.marginBottom =  TRGame.instance.gameHud.bottomHeight;
		
		// A saved margin above zero takes the place of the HUD height.
		if (_bottomHeight > 0) {
			_list.marginBottom = _bottomHeight;
		}
		
		_list.y = listY ;
		
		// The craft menu shows counts from the yard, so it is refreshed after a sale.
		if (_craftMenu != null)
			_craftMenu.updateCounts();
	}
	
	// This is when we tap the little circular info button
	public void HandleInfoButton(TRButton btn) {
		// No info dialogs while a tutorial is on screen.
		if (TRTutorial._currentTutorial != null) // Tutorial running, short out here
			return;
		
		TRListItem listItem = (TRListItem)btn.data;
		TRYardInfo yi = (TRYardInfo)listItem.itemObj;
		
		TREngineInfo ei = new TREngineInfo(yi.engineID, yi.partType == TRYardType.engine ? "E" : "F");
		// Shown as speed × 500, e.g. 0.12 shows as 60 MPH.
		string engineSpeed = ((int)(ei.speed * 500f)).ToString() + " MPH";
		
		TRDialog dlg = new TRDialog(ei.name + "\n\nSpeed: " + engineSpeed + "\nBase Capacity: " + ei.maxCars + " cars" +
			"\nBase Fuel: " + ei.fuelCapacity + "\nMax engines: " + ei.maxEngines + "\nMax fuelcars: " + ei.maxTenders, "Continue", false, TRDlgEffect.None);
		TRDialogQueue.addDialog(dlg);
	}
	
	// Actually remove the sellable item
	public void HandleSellItemDlg(TRDialog dlg) {
		// Index 1 is "sell" in "cancel,sell".
		if (dlg.buttonIdx == 1) {
			// We sold it, remove from Yard and update commands on this screen
			TRYardInfo yi = (TRYardInfo)dlg.data;
			yi.count--;
			TRPlayer.coins += TREngineInfo.engineSellPrice(yi.engineID);
			Reload();
		}
	}
	
	// This is when we tap the gold yard button
	public void HandleSellItem(TRButton btn) {
		TRYardInfo yi = (TRYardInfo)btn.data;
		TREngineInfo ei = new TREngineInfo(yi.engineID, yi.partType == TRYardType.engine ? "E" : "F");
		
		// Checked again because the count can reach 0 while rows stay on screen.
		if (yi.count > 0) {
			TRDialog dlg = new TRDialog(" \n\nSell a " + ei.name + " " + (yi.partType == TRYardType.engine ? "engine" : "fuelcar") + " for " + TREngineInfo.engineSellPrice(ei.engineID).ToString("n0") + " coins?", "cancel,sell", false, TRDlgEffect.None);
			dlg.data = yi;
			dlg.SignalSelection += HandleSellItemDlg;
			
			// Add a pretty train car! <<~~-oOo-
			TREngine engine = new TREngine(ei, false, -1);
			engine.addImg();
			engine.scale = 0.25f;
			// Shifts the engine right by half its scaled length.
			engine.x = engine.engineLength/2 * engine.scale;
			engine.y = 25f;
			dlg.AddChild(engine);
			
			
			TRDialogQueue.addDialog(dlg);
		} else {
			TRDialogQueue.addDialog(new TRDialog("You don't have any " + ei.name + "s left to sell!", "Continue", false, TRDlgEffect.None));
		}
	}
	
	#region Events
	// -----------------------
	// User hit a particular Yard item
	// ---------------------------
	public void itemClicked(TRListItem item, Vector2 tapPos) {
		TRYardInfo yi = (TRYardInfo)item.itemObj;
		TREngineInfo ei = new TREngineInfo(yi.engineID, yi.partType == TRYardType.engine ? "E" : "F");
		
		// Do not do something for an invalid item
		// ---------------------------------
		if (ei.name == null)
			return;
		
		// Null when nothing is subscribed.
		if (SignalYardPick != null) {
			SignalYardPick(yi);
		}
	}	
	#endregion
}

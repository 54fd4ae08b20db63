/*
 * Builds a full-screen menu for opening crates, with the regular crate stack a quarter screen
 * right of centre and the special stack mirrored on the left, each with a count capped at 999, an
 * open button and a bux price. Both buttons share one handler. It tells the stacks apart by
 * comparing the sender with the stored button fields, charges openCost, draws a random part from
 * an engine list chosen by a random level, and queues a result dialog. After each paid opening,
 * Reload refreshes both counts and the linked craft menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class TRCrateList : TRMenu {
	
	TRList _list;
	float _bottomHeight;
	TRCraftMenu _craftMenu;
	FLabel _crateCount;
	FLabel _crateSpecialCount;
	TRButton _uncrateBtn;
	TRButton _uncrateSpecialBtn;
	/// <summary>
	/// Price in bux for opening one crate of either kind. It is shown on both cost labels and
	/// granted once by the tutorial branch in the constructor.
	/// </summary>
	int openCost = 10;
	
	public TRCrateList(Dictionary<string, object> args) : base(args) {
		
		// The craft menu is optional, and every later use checks it for null before refreshing its
		// counts.
		if(args.ContainsKey("craftMenu")) {
			_craftMenu = (TRCraftMenu)args["craftMenu"];
		}
		
		FSprite bg = new FSprite("white_pixel");
		// A centred black quad twice the screen size covers the whole view behind the menu.
		bg.width = Futile.screen.width*2.0f;
		bg.height = Futile.screen.height*2.0f;
		bg.color = Color.black;
		AddChild(bg);
		
		FSprite crateImg = new FSprite("jobcar_crate");
		crateImg.anchorY = 1.0f;
		crateImg.x = Futile.screen.halfWidth/2.0f;
		crateImg.y = Futile.screen.halfHeight + 6.0f;
		AddChild(crateImg);
		
		FSprite crateCountBg = new FSprite("crate_count");
		crateCountBg.x = crateImg.x;
		// The crate's anchorY of 1 puts its top at y, so y minus its height is its bottom edge.
		// Subtracting half the badge height and 2 more sets the badge just under the crate.
		crateCountBg.y = crateImg.y - crateImg.height - crateCountBg.height/2.0f - 2.0f;
		AddChild(crateCountBg);
		
		// Counts above 999 are shown as 999 so the number fits the badge, and "n0" adds group
		// separators with no decimals.
		_crateCount = new FLabel("silkscreen",Mathf.Min(TRCrates.crateCount(),999).ToString("n0"));
		_crateCount.x = crateImg.x;
		_crateCount.anchorX = 0.5f;
		_crateCount.scale = 2.0f;
		// At scale 2 the label moves 4 units left and then 2.5 right, ending 1.5 units left of the
		// badge centre.
		_crateCount.SetPosition(crateCountBg.x-(2.0f*_crateCount.scale)+2.5f,crateCountBg.y);
		AddChild(_crateCount);
		
		_uncrateBtn = new TRButton("crate_button");
		_uncrateBtn.SignalRelease += HandleCrateBtn;
		_uncrateBtn.SetPosition(crateCountBg.x, crateCountBg.y-28.0f);
		AddChild(_uncrateBtn);
		
		// The label is anchored right and ends in trailing spaces, which leave a gap for the bux
		// icon drawn from the same x with a left anchor.
		FLabel costLbl = new FLabel("silkscreen", openCost + "   ");
		costLbl.anchorX = 1.0f;
		costLbl.SetPosition(_uncrateBtn.x, _uncrateBtn.y-17.0f);
		AddChild(costLbl);
		FSprite buxImg = new FSprite("bux");
		buxImg.anchorX = 0.0f;
		buxImg.SetPosition(costLbl.x, costLbl.y);
		AddChild(buxImg);
		
		FSprite crateImgSpecial = new FSprite("event_crate");
		crateImgSpecial.anchorY = 1.0f;
		crateImgSpecial.x = -Futile.screen.halfWidth/2.0f;
		crateImgSpecial.y = Futile.screen.halfHeight + 6.0f;
		AddChild(crateImgSpecial);
		
		FSprite crateCountBgSpecial = new FSprite("crate_count");
		crateCountBgSpecial.x = crateImgSpecial.x;
		// Uses the regular badge's y so both rows line up.
		crateCountBgSpecial.y = crateCountBg.y;
		AddChild(crateCountBgSpecial);
		
		_crateSpecialCount = new FLabel("silkscreen",Mathf.Min(TRCrates.specialCrateCount(),999).ToString("n0"));
		_crateSpecialCount.anchorX = 0.5f;
		_crateSpecialCount.scale = 2.0f;
		_crateSpecialCount.SetPosition(crateCountBgSpecial.x-(2.0f*_crateCount.scale)+2.5f,crateCountBg.y);
		AddChild(_crateSpecialCount);
		
		_uncrateSpecialBtn = new TRButton("crate_button");
		// Both buttons use one handler, which tells them apart by reference.
		_uncrateSpecialBtn.SignalRelease += HandleCrateBtn;
		_uncrateSpecialBtn.SetPosition(crateImgSpecial.x, crateCountBgSpecial.y-28.0f);
		AddChild(_uncrateSpecialBtn);
		
		FLabel costLblSpecial = new FLabel("silkscreen", openCost + "   ");
		costLblSpecial.anchorX = 1.0f;
		costLblSpecial.SetPosition(_uncrateSpecialBtn.x, _uncrateBtn.y-17.0f);
		AddChild(costLblSpecial);
		FSprite buxImgSpecial = new FSprite("bux");
		buxImgSpecial.anchorX = 0.0f;
		buxImgSpecial.SetPosition(costLblSpecial.x, costLbl.y);
		AddChild(buxImgSpecial);
		
		// Until tutorial step 23 is done, each construction of this menu grants openCost bux,
		// calls TRParts.addParts(1, 3) and points the tutorial at the regular open button.
		if(!TRTutorial.ItemComplete(TRTutorialStep.Step23)) {
			if(TRTutorial.CurrentStep() == TRTutorialStep.Step22) {
				TRTutorial.Complete(TRTutorialStep.Step22);	
			}
			TRPlayer.bux += openCost;
			
			TRParts.addParts(1,3);
			if(_craftMenu != null) {
				_craftMenu.updateCounts();
			}
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step23,_uncrateBtn.sprite.GlobalRect()));
		}
	}
	
	/// <summary>
	/// Re-reads both counts with the same 999 cap and lets the craft menu refresh, because an
	/// opening changes both crates and parts.
	/// </summary>
	void Reload() {
		
		_crateCount.text = Mathf.Min(TRCrates.crateCount(),999).ToString("n0");
		_crateSpecialCount.text = Mathf.Min(TRCrates.specialCrateCount(),999).ToString("n0");
		
		if(_craftMenu != null) {
			_craftMenu.updateCounts();
		}
	}
	
	public void HandleCrateBtn(TRButton btn) {
		// The checks run in order, so a player with an empty stack and too few bux sees only the
		// no-crates dialog.
		if((btn == _uncrateBtn && TRCrates.crateCount() == 0) ||
			(btn == _uncrateSpecialBtn && TRCrates.specialCrateCount() == 0)) {
			TRDialog dlg = new TRDialog("You have no crates to open!", "ok", false, TRDlgEffect.None);
			TRDialogQueue.addDialog(dlg);
		} else if(openCost > TRPlayer.bux) {
			TRDialog dlg = new TRDialog("You do not have enough bux to open this crate.", "get bux,ok", false, TRDlgEffect.None);
			// The "get bux" choice on this dialog is handled by TRGame.getBux.
			dlg.SignalSelection += TRGame.getBux;
			TRDialogQueue.addDialog(dlg);
		} else {			
			// Bux are deducted before the crate is fetched.
			TRPlayer.bux -= openCost;
			NBSoundManager.PlaySound("opencrate");
			TRCrateInfo crate = btn == _uncrateSpecialBtn ? TRCrates.getSpecialCrate() : TRCrates.getCrate();

			if(crate != null) {
				TREngineInfo engineInfo = null;
					
				if(btn == _uncrateSpecialBtn) {
					List<TREngineInfo> specialEngines = TREngineInfo.allSpecialEngines(RXRandom.Range(1,Mathf.Min(TRPlayer.level,TRCrateInfo.maxCrateLvl)+1));
					
					TRGame.Log(specialEngines.Count);
					// Unity's integer Random.Range excludes its upper bound, so this picks an
					// index from 0 to Count-1.
					engineInfo = specialEngines[Random.Range(0, specialEngines.Count)];
				} else {
					List<TREngineInfo> engines = TREngineInfo.allEngines(Mathf.Abs(RXRandom.Range(1,Mathf.Min(TRPlayer.level,TRCrateInfo.maxCrateLvl)+1)));
					engineInfo = engines[Random.Range(0, engines.Count)];
				}
				
				if(engineInfo != null) {
					
					bool forceILetterForTut = false;
					// While step 24 is pending, the drawn part is replaced by engine 1 and no
					// crate is removed, so the bux granted in the constructor pay for this
					// tutorial opening.
					if(!TRTutorial.ItemComplete(TRTutorialStep.Step24)) {
						forceILetterForTut = true;
						engineInfo = new TREngineInfo(1, "E");
					}
					
					TRParts.addParts(engineInfo.engineID,1);
					if(!forceILetterForTut) {
						// Removes one crate of the opened crate's level.
						TRCrates.addCrate(crate.level, -1);
					}
					// The leading blank lines push the text down, leaving room for the engine
					// image added below.
					TRDialog dlg = new TRDialog(" \n\n\nYou found a " + engineInfo.name + " part!", "ok", false, TRDlgEffect.Splinters);
					
					// A separate engine info for the same ID, used only to draw the part in the
					// dialog.
					TREngineInfo reqEngineInfo = new TREngineInfo(engineInfo.engineID, "E");

					TREngine engine = new TREngine(reqEngineInfo, false, -1);
					engine.addImg();
					engine.scale = 0.5f;
					engine.x = (engine.engineLength/2.0f)*engine.scale;
					engine.y = 18.0f;
					dlg.AddChild(engine);
					
					if(forceILetterForTut) {
						if(TRTutorial.CurrentStep() == TRTutorialStep.Step23) 
							TRTutorial.Complete(TRTutorialStep.Step23);
						// The tutorial highlight targets the dialog's first button, its "ok"
						// choice.
						TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step24,dlg.ButtonWithIndex(0).sprite.GlobalRect()));
					}
					if(_craftMenu != null) {
						// Lets the craft menu react to the selection made on the result dialog.
						dlg.SignalSelection += _craftMenu.HandleTutorialDlg;
					}
					TRDialogQueue.addDialog(dlg);
				}
			}
			
			Reload();
		}
	}
	
	/// <summary>
	/// Renders one list row for a TRCrateInfo: a quarter-scale crate icon 70 units in from the
	/// row's left edge, followed by a label with the crate count.
	/// </summary>
	public void drawItem(TRListItem item) {
		
		TRCrateInfo info = (TRCrateInfo)item.itemObj;
		
		FSprite crateSprite = new FSprite("jobcar_crate");
		crateSprite.scale = 0.25f;
		crateSprite.y = 2.0f;
		crateSprite.x = -item.itemRect.width/2.0f + 70.0f;
		item.AddChild(crateSprite);
		
		FLabel crateLabel = new FLabel("silkscreen","Level ?" +" crate - x"+info.num.ToString("n0"));
		crateLabel.anchorX = 0.0f;
		crateLabel.x = -40.0f;
		item.AddChild(crateLabel);
	}
}

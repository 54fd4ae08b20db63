/*
 * Lists every engine part the player owns at least one of, one row per part, and runs crafting and
 * gifting as chains of queued dialogs. Crafting goes from the craft button through itemClicked,
 * HandleCraftChoiceDlg and askCraft to HandlePurchaseDlg, which spends parts, adds a yard item and
 * calls Reload. Gifting goes from HandleGiftButton through HandleGiftDialog and HandleCodeEntryDlg
 * to the gift client, whose callback HandleGiftSent charges bux and removes one part. Typing of
 * the friend code happens in HandleUpdate, which is hooked to the frame update only while the menu
 * is on stage.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TRPartsList : TRMenu
{
	/// <summary>
	/// Replaced by a fresh instance on every Reload, so other code should not keep a reference to
	/// it.
	/// </summary>
	private TRList _list;
	private TRCraftMode _craftMode;
	/// <summary>
	/// Saved from the constructor so Reload can restore the same bottom margin without the
	/// constructor args.
	/// </summary>
	private float _bottomHeight;
	private TRCraftMenu _craftMenu;
	/// <summary>
	/// Set when a gift is sent and read by HandleGiftSent to know which part to charge for, then
	/// cleared.
	/// </summary>
	private TRPartsInfo _giftingPart;
	/// <summary>
	/// Gates HandleUpdate; true only between a tap on the code box and the code dialog closing or
	/// the gift result arriving.
	/// </summary>
	private bool _textBoxOn;
	private bool _textDlg;
	private TouchScreenKeyboard _touchKeyboard;
	private FLabel _codeLbl;
	private FLabel _codeCursor;
	/// <summary>
	/// Prefills the code box and on-screen keyboard on the next gift so a repeat recipient need not
	/// retype.
	/// </summary>
	private string _lastCodeEntered = "";
	/// <summary>
	/// Loops the cursor fade for the code entry dialog; HandleCodeEntryDlg destroys it, so
	/// HandleGiftDialog must have created it first.
	/// </summary>
	private TweenChain _cursorBlink;
	/// <summary>
	/// Kept so HandleGiftSent can take the Sending dialog off the queue once the client answers.
	/// </summary>
	private TRDialog _sendingDlg;
	
	public TRPartsList (Dictionary<string ,object> args) : base(args)
	{
		if (args.ContainsKey("craftMenu")) {
			_craftMenu = (TRCraftMenu)(args["craftMenu"]);	
		}
		if (args.ContainsKey("craftMode")) {
			// The craft mode arrives as a boxed int and is cast to the enum; without the key the
			// mode is NewEngine.
			_craftMode = (TRCraftMode)((int)args["craftMode"]);	
		} else {
			_craftMode = TRCraftMode.NewEngine;
		}
		
		FSprite bg = new FSprite("white_pixel");
		// Twice the screen size so the black background still covers the screen wherever the
		// container sits.
		bg.width = Futile.screen.width * 2;
		bg.height = Futile.screen.height * 2;
		bg.color = Color.black;
		AddChild(bg);

		_list = new TRList();
		AddChild(_list);
		
		List<TRPartsInfo> parts = TRParts.parts;
		TRGame.Log("TRParts.count: " + parts.Count);
		for (int i=0; i < parts.Count; i++) {
			TRPartsInfo part = parts[i];
			// Parts with a zero or negative count get no row, so a part disappears from the list
			// once its last unit is spent or sent.
			if (part.count > 0) {
				TRListItem item = new TRListItem("passenger_list_item", part, 0);
				// drawItem unhooks itself after its first full draw, so each row builds its
				// children only once.
				item.SignalDrawItem += drawItem;
				TRGame.Log("_list.addItem(" + part + ")");
				_list.addItem(item);
			}
		}
		
		_list.marginBottom = TRGame.instance.gameHud.bottomHeight;
		// The extra value must be a boxed float; it adds to the HUD's bottom height instead of
		// replacing it.
		if (args.ContainsKey("bottomHeight"))
			_list.marginBottom += (float)args["bottomHeight"];
		
		_bottomHeight = _list.marginBottom;
		
		if (_list.itemCount() == 0) {
			FLabel emptyLbl = new FLabel("silkscreen", "You have no parts,\nopen crates to get more!");
			emptyLbl.color = Color.white.CloneWithNewAlpha(0.7f);
			// Shifting up by half the bottom margin centres the label in the space above the HUD.
			emptyLbl.y += _bottomHeight/2;
			AddChild(emptyLbl);
		}
		
		// Only when a row exists for the tutorial arrow to point at: step 25 is closed if current,
		// then step 26 is shown on the first row.
		if (!TRTutorial.ItemComplete(TRTutorialStep.Step26) && _list.itemCount() > 0) {
			if (TRTutorial.CurrentStep() == TRTutorialStep.Step25) TRTutorial.Complete(TRTutorialStep.Step25);
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step26,_list.itemAtIndex(0).GlobalRect()));
		}
	}
	
	/// <summary>
	/// Rebuilds the rows from the current part counts; used after crafting and after a gift so
	/// counts and the craft buttons match the data.
	/// </summary>
	private void Reload() {
		RemoveChild(_list);
		_list = null;
		_list = new TRList();
		
		AddChild(_list);
		
		List<TRPartsInfo> parts = TRParts.parts;
		TRGame.Log("TRParts.count: " + parts.Count);
		for (int i=0; i < parts.Count; i++) {
			TRPartsInfo part = parts[i];
			if (part.count > 0) {
				TRListItem item = new TRListItem("passenger_list_item", part, 0);
				item.SignalDrawItem += drawItem;
				TRGame.Log("_list.addItem(" + part + ")");
				_list.addItem(item);
			}
		}
		
		_list.marginBottom = _bottomHeight;
		
		if (_craftMenu != null) {
			// The craft menu shows its own counts, which would go stale after parts are spent.
			_craftMenu.updateCounts();
		}
	}
	
	/// <summary>
	/// Lays out one row left to right: craft, info and gift buttons 2 px apart, then the engine
	/// image, then the name and part count.
	/// </summary>
	public void drawItem(TRListItem listItem) {
		TRPartsInfo part = (TRPartsInfo)listItem.itemObj;
		TREngineInfo engine = new TREngineInfo(part.engineId, "EF");
		
		// An ID with no engine data gets a plain label and no buttons.
		if (engine.name == null) {
			FLabel label = new FLabel("silkscreen", "Unknown Part");
			listItem.AddChild(label);
			return;
		}
		
		// Created even when not shown, because the info and gift buttons are placed relative to
		// its width.
		TRButton _craftButton = new TRButton("craft_button");
		_craftButton.data = listItem;
		_craftButton.x = -listItem.itemRect.width/2 + _craftButton.width/2 + 2;
		_craftButton.SignalPress += HandleCraftButton;
		
		TRButton _infoButton = new TRButton("info_button");
		_infoButton.data = listItem;
		_infoButton.x = _craftButton.x + _craftButton.width + 2;
		listItem.AddChild(_infoButton);
		_infoButton.SignalPress += HandleInfoButton;
		
		TRButton _giftButton = new TRButton("gift_button");
		_giftButton.data = listItem;
		_giftButton.x = _infoButton.x + _infoButton.width + 2;
		listItem.AddChild(_giftButton);
		_giftButton.SignalPress += HandleGiftButton;
		
		TREngine engineImg = new TREngine(engine,false,-1);
		engineImg.addImg();
		engineImg.scale = 0.25f;
		TRGame.Log("drawing list item: " + engine.engineID);
		engineImg.y = -6;
		engineImg.x = _giftButton.x + _giftButton.width/2 + engineImg.engineLength * engineImg.scale + 6;
		listItem.AddChild(engineImg);
		
		FLabel engineName = new FLabel("silkscreen", engine.name);
		engineName.anchorX = 0;
		engineName.x = engineImg.x + 6;
		engineName.y = 5;
		listItem.AddChild(engineName);
		
		// Shows owned versus needed, e.g. "Parts: 12 / 10" when the craft cost is 10.
		FLabel parts = new FLabel("silkscreen", "Parts: " + part.count.ToString("n0") + " / " + TRParts.craftCostForEngineID(part.engineId));
		parts.anchorX = 0;
		parts.x = engineName.x;
		parts.y = -3;
		listItem.AddChild(parts);
		
		// With 12 parts and a cost of 10 the text turns green and the craft button is added; with
		// 4 it stays uncoloured and the button slot is left empty.
		if (part.count >= TRParts.craftCostForEngineID(part.engineId)) {
			engineName.color = parts.color = Color.green;
			listItem.AddChild(_craftButton);
		}
		
		listItem.SignalDrawItem -= drawItem;
	}
	
	/// <summary>
	/// Button 0 is cancel. The count is checked again here, since parts may have been spent or sent
	/// while the dialogs were open.
	/// </summary>
	public void HandlePurchaseDlg (TRDialog dlg) {
		if (dlg.buttonIdx == 0) {
			return;	
		}
		
		Dictionary<string,object> data = (Dictionary<string, object>)dlg.data;
		TREngineInfo engine = (TREngineInfo)data["engine"];
		// The dictionary is built by askCraft with the keys mode and engine.
		TRCraftMode mode = (TRCraftMode)data["mode"];
		
		TRPartsInfo part = TRParts.partsForEngineID(engine.engineID);
		int cost = TRParts.craftCostForEngineID(engine.engineID);
		int nParts = part.count;
		
		if (cost > nParts) {
			TRDialogQueue.addDialog(new TRDialog("You do not have the " + cost.ToString("n0") + " parts required",
				"ok",false));
			return;
		} else {
			NBSoundManager.PlaySound("crafting");
			
			if (mode == TRCraftMode.NewEngine) {
				part.count -= cost;
				TRYard.addItem(part.engineId, TRYardType.engine, 1);
				Reload();
				
				// Crafting the first engine closes step 28 and points step 29 at the craft menu's
				// yard button.
				if (!TRTutorial.ItemComplete(TRTutorialStep.Step29)) {
					TRTutorial.Complete(TRTutorialStep.Step28);
					TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step29,_craftMenu._yardBtn.sprite.GlobalRect()));
				}
				
				// check achievements
				List<int> ids = new List<int>();
				// Collects distinct engine IDs the player holds, both as yard engines with a
				// positive count and as engines of running trains.
				foreach (TRYardInfo yardItem in TRYard.items) {
					if (yardItem.count>0 && yardItem.partType == TRYardType.engine) {
						if (!ids.Contains(yardItem.engineID)) {
							ids.Add(yardItem.engineID);
						}
					}
				}
				
				foreach (TRTrainInfo trainItem in TRPlayer.trains) {
					if (!ids.Contains(trainItem.engineInfo.engineID)) {
						ids.Add(trainItem.engineInfo.engineID);
					}
				}
				
				// Each set achievement needs four consecutive engine IDs, such as 1 to 4; yard
				// engines 1 and 2 plus trains using 3 and 4 complete SteamerSet.
				if (!NBAchievement.IsComplete(TRAchievementType.SteamerSet) &&
					ids.Contains(1) && ids.Contains(2) &&
					ids.Contains(3) && ids.Contains(4)) {
						NBAchievement.Complete(TRAchievementType.SteamerSet,100);
				}
				
				if (!NBAchievement.IsComplete(TRAchievementType.ExpressSet) &&
					ids.Contains(5) && ids.Contains(6) &&
					ids.Contains(7) && ids.Contains(8)) {
						NBAchievement.Complete(TRAchievementType.ExpressSet,100);
				}
				
				if (!NBAchievement.IsComplete(TRAchievementType.StandardSet) &&
					ids.Contains(9) && ids.Contains(10) &&
					ids.Contains(11) && ids.Contains(12)) {
						NBAchievement.Complete(TRAchievementType.StandardSet,100);
				}
				
				if (!NBAchievement.IsComplete(TRAchievementType.ZephyrSet) &&
					ids.Contains(13) && ids.Contains(14) &&
					ids.Contains(15) && ids.Contains(16)) {
						NBAchievement.Complete(TRAchievementType.ZephyrSet,100);
				}
				
				if (!NBAchievement.IsComplete(TRAchievementType.FreighterSet) &&
					ids.Contains(17) && ids.Contains(18) &&
					ids.Contains(19) && ids.Contains(20)) {
						NBAchievement.Complete(TRAchievementType.FreighterSet,100);
				}
				
			} else if (mode == TRCraftMode.NewFuel) {
				part.count -= cost;
				TRYard.addItem(part.engineId, TRYardType.fuel, 1);
				Reload();
			}
		}
	}
	
	/// <summary>
	/// Runs on either button: the cursor blink, typing and on-screen keyboard are shut down before
	/// the choice is checked.
	/// </summary>
	public void HandleCodeEntryDlg (TRDialog dlg) {
		_cursorBlink.destroy();
		_textBoxOn = false;
		if (_touchKeyboard != null) {
			_touchKeyboard.active = false;
			_touchKeyboard = null;
		}
		// Button 1 is Send; an empty code sends nothing and shows no message.
		if (dlg.buttonIdx == 1) {
			TRPartsInfo part = (TRPartsInfo)dlg.data;
			if (_codeLbl.text.Length > 0 && part != null) {
				TRDialog _dlg = _sendingDlg = new TRDialog("Sending...",null,false);
				TRDialogQueue.addDialog(_dlg);
				
				_giftingPart = part;
				TRGiftClient giftClient = (TRGiftClient)((Futile.instance as MonoBehaviour).gameObject.GetComponent(typeof(TRGiftClient)));
				
				// Subscribed before sendPart so a result reported during the call still reaches
				// HandleGiftSent.
				giftClient.SignalGiftSent += HandleGiftSent;
				giftClient.sendPart(_codeLbl.text,part.engineId);
				
				_lastCodeEntered = _codeLbl.text;
			}
		}
	}
	
	/// <summary>
	/// Button 1 is Gift. Gifting costs as many bux as the part's craft cost in parts.
	/// </summary>
	public void HandleGiftDialog (TRDialog dlg) {
		if (dlg.buttonIdx == 1) {
			TRPartsInfo part = (TRPartsInfo)dlg.data;
			TREngineInfo eInfo = new TREngineInfo(part.engineId,"E");
			
			TRDialog _dlg;
			int cost = TRParts.craftCostForEngineID(part.engineId);
			if (cost > TRPlayer.bux) {
				_dlg = new TRDialog("You do not have enough bux to gift this part.",
					"get bux,ok",false);
				_dlg.SignalSelection += TRGame.getBux;
				TRDialogQueue.addDialog(_dlg);
				return;
			}
			
			// The blank lines in the message leave room for the code box placed at y 20.
			_dlg = new TRDialog("Enter recipient's friend code:\n(found on options screen)\n\n\n\n ",
					"Cancel,Send",false);
			_dlg.data = part;
			_dlg.SignalSelection += HandleCodeEntryDlg;
			
			_codeLbl = new FLabel("silkscreen",_lastCodeEntered);
			_codeLbl.scale = 2;
			_codeLbl.color = Color.black;
			
			_codeCursor = new FLabel("silkscreen","|");
			_codeCursor.color = Color.black;
			_codeCursor.scale = 2;
			// Puts the cursor just after the prefilled code.
			_codeCursor.x = _codeLbl.textRect.width;
			
			Tween hideCur = new Tween(_codeCursor,0.3f,new TweenConfig().floatProp("alpha",0,false));
			Tween showCur = new Tween(_codeCursor,0.3f,new TweenConfig().floatProp("alpha",1,false));
			
			_cursorBlink = new TweenChain();
			// Fades out and back in over 0.3 s each and restarts on completion, so it blinks until
			// destroyed.
			_cursorBlink.append(hideCur).append(showCur).setOnCompleteHandler(delegate(AbstractTween tween) {
				(tween as TweenChain).restart();	
			});
			
			_cursorBlink.play();
			
			FButton textArea = new FButton("white_pixel");
			textArea.sprite.width = 90;
			textArea.sprite.height = 16;
			textArea.alpha = 0.9f;
			_codeCursor.y = _codeLbl.y = textArea.y = 20;
			
			textArea.SignalRelease += HandleGiftTextTap;
			_dlg.AddChild(textArea);
			_dlg.AddChild(_codeLbl);
			_dlg.AddChild(_codeCursor);
			
			TRDialogQueue.addDialog(_dlg);
			
			_textDlg = true;
		}
	}
	
	/// <summary>
	/// Typing stays off until the box is tapped; on handheld devices the on-screen keyboard opens
	/// with the current code.
	/// </summary>
	public void HandleGiftTextTap (FButton btn) {
		_textBoxOn = true;
		if (SystemInfo.deviceType == DeviceType.Handheld) {
			_touchKeyboard = TouchScreenKeyboard.Open(_codeLbl.text,TouchScreenKeyboardType.ASCIICapable,false,false,false,false,_lastCodeEntered);
		}
	}
	
	/// <summary>
	/// Unhooks itself first so a later send does not run this handler twice.
	/// </summary>
	public void HandleGiftSent(bool success) {
		TRGiftClient giftClient = (TRGiftClient)((Futile.instance as MonoBehaviour).gameObject.GetComponent(typeof(TRGiftClient)));
		giftClient.SignalGiftSent -= HandleGiftSent;
		
		TRDialogQueue.removeDialog(_sendingDlg);
		if (success) {
			// Bux and the part are only charged once the send succeeds; the count never drops
			// below zero here.
			TRPlayer.bux -= TRParts.craftCostForEngineID(_giftingPart.engineId);
			if (_giftingPart.count > 0)
				_giftingPart.count--;
			
			TRDialogQueue.addDialog(new TRDialog("Your part has been sent!","Continue",false,TRDlgEffect.Confetti));
		} else {
			TRDialogQueue.addDialog(new TRDialog("There was an error sending your part. Please try again later.","Continue",false,TRDlgEffect.Breakdown));
		}
		
		_giftingPart = null;
		_textBoxOn = false;
		
		if (_touchKeyboard != null) {
			_touchKeyboard.active = false;
			_touchKeyboard = null;
		}
		
		Reload();
	}
	
	/// <summary>
	/// Ignored while a tutorial is showing, and only offered for parts with a positive count once
	/// the player has a friend code.
	/// </summary>
	public void HandleGiftButton (TRButton btn) {
		if (TRTutorial._currentTutorial != null) {
			return;
		}
		
		if (TRPlayer.giftID == null) {
			TRDialogQueue.addDialog(new TRDialog("You have not been assigned a friend code yet. Please try again later.",
				"Continue",false,TRDlgEffect.None));
			return;
		}
		
		TRListItem item = (TRListItem)btn.data;
		TRPartsInfo part = (TRPartsInfo)item.itemObj;
		TREngineInfo eInfo = new TREngineInfo(part.engineId,"E");
		if (part.count <= 0)
			return;
		
		TRDialog _dlg = new TRDialog("Gift one " + eInfo.name + " part to a friend at a cost of " + 
			TRParts.craftCostForEngineID(part.engineId) + " bux?","Cancel,Gift",false);
		_dlg.data = part;
		_dlg.SignalSelection += HandleGiftDialog;
		TRDialogQueue.addDialog(_dlg);
	}
	
	/// <summary>
	/// HandleUpdate runs every frame only while the menu is on stage; removal unhooks it again.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage ();
	}
	
	public override void HandleRemovedFromStage ()
	{
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage ();
	}
	
	/// <summary>
	/// Edits the code label from keyboard input: backspace deletes, newline is skipped, other
	/// characters append up to 8.
	/// </summary>
	public void HandleUpdate () {
		if (_textBoxOn) {
			foreach (char c in Input.inputString) {
				if (c == "\b"[0]) {
					if (_codeLbl.text.Length != 0) {
						_codeLbl.text = _codeLbl.text.Substring(0,_codeLbl.text.Length-1);
					}
				} else {
					if (c == "\n"[0]) { 
						continue; 
					}
					else {
						// With "ABCDEFGH" already entered, a typed "I" is dropped.
						if (_textBoxOn && _codeLbl.text.Length < 8) {
							_codeLbl.text += c;
						}
					}
				}
			}
			
			if (_touchKeyboard != null) {
				// The on-screen keyboard's text replaces whatever was typed, cut to 8 characters.
				_codeLbl.text = _touchKeyboard.text.Substring(0,Mathf.Min(_touchKeyboard.text.Length,8));
								
				if (_touchKeyboard.done) {
					// Only the reference is dropped when the keyboard finishes; the label keeps
					// its text.
					_touchKeyboard = null;
				}
			}
			
			_codeCursor.x = _codeLbl.textRect.width;
		}
	}
	
	public void HandleInfoButton (TRButton btn) {
		if (TRTutorial._currentTutorial != null) {
			return;
		}
		
		TRListItem item = (TRListItem)btn.data;
		TRPartsInfo part = (TRPartsInfo)item.itemObj;
		TREngineInfo eInfo = new TREngineInfo(part.engineId,"E");
		// Shown speed is the stored speed times 500, truncated, e.g. 0.1 gives 50 MPH.
		string speedStr = ((int)(eInfo.speed * 500)).ToString() + " MPH";
		TRDialog dlg = new TRDialog(eInfo.name + "\n\n" +
			"Speed: " + speedStr + "\n" +
			"Base Capacity: " + eInfo.maxCars + " cars\n" +
			"Base Fuel: " + eInfo.fuelCapacity + "\n" +
			"Max engines: " + eInfo.maxEngines + "\n" +
			"Max fuelcars: " + eInfo.maxTenders,"Continue",false);
		TRDialogQueue.addDialog(dlg);
	}
	
	public void HandleCraftButton (TRButton btn) {
		TRListItem item = (TRListItem)btn.data;
		
		// The tap position is not used by itemClicked, so zero is passed.
		itemClicked(item,Vector2.zero);
	}
	
	/// <summary>
	/// Asks whether to craft a fuel car or an engine; button 0 is Fuel car and 1 is Engine, which
	/// HandleCraftChoiceDlg relies on.
	/// </summary>
	public void itemClicked (TRListItem item, Vector2 tapPos) {
		TRPartsInfo part = (TRPartsInfo)item.itemObj;
		TREngineInfo engine = new TREngineInfo(part.engineId,"EF");
		
		if (engine.name == null)
			return;
		
		int cost = TRParts.craftCostForEngineID(part.engineId);
		// The leading blank lines leave room for the preview engine drawn above the text.
		TRDialog _dlg = new TRDialog(" \n\n\n\n\nWould you like to craft a new " +
			engine.name + "\nFuel Car or Engine?","Fuel car,Engine",true);
		_dlg.data = part;
		
		TREngine previewEngine = new TREngine(engine,false,-1);
		previewEngine.addImg();
		previewEngine.scale = 0.5f;
		previewEngine.x = previewEngine.engineLength/2 * previewEngine.scale;
		previewEngine.y = 18;
		_dlg.AddChild(previewEngine);
		
		// Closes step 26 if current and points step 27 at the Engine button.
		if (!TRTutorial.ItemComplete(TRTutorialStep.Step27)) {
			if (TRTutorial.CurrentStep() == TRTutorialStep.Step26)
				TRTutorial.Complete(TRTutorialStep.Step26);
			TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step27,_dlg.ButtonWithIndex(1).sprite.GlobalRect()));
		}
			
		
		_dlg.SignalSelection += HandleCraftChoiceDlg;
		TRDialogQueue.addDialog(_dlg);
	}
	
	/// <summary>
	/// Builds the confirmation dialog for either mode and passes mode and engine to
	/// HandlePurchaseDlg in a dictionary.
	/// </summary>
	private void askCraft(TREngineInfo engine,TRCraftMode mode) {
		if (mode == TRCraftMode.NewEngine) {
			TRDialog _dlg = new TRDialog(" \n\n\n\n\nCraft a new " + engine.name + " Engine and place in your yard for " +
					TRParts.craftCostForEngineID(engine.engineID).ToString("n0") + " parts?",
					"cancel,Yes",false);
			
			// Image numbers are padded to three digits, e.g. 7 gives "engine_007"; fuel cars add
			// "_f".
			FSprite engineImg = new FSprite("engine_" + engine.engineImg.ToString("000"));
			engineImg.scale = 0.5f;
			engineImg.anchorY = 0;
			engineImg.y = 18;
			_dlg.AddChild(engineImg);
			
			// Only the engine path advances the tutorial, from step 27 to step 28.
			if (!TRTutorial.ItemComplete(TRTutorialStep.Step28)) {
				if (TRTutorial.CurrentStep() == TRTutorialStep.Step27)
					TRTutorial.Complete(TRTutorialStep.Step27);
				TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step28,_dlg.ButtonWithIndex(1).sprite.GlobalRect()));
			}
			
			_dlg.data = new Dictionary<string, object>() {
				{"mode",mode},
				{"engine",engine}
			};
			_dlg.SignalSelection += HandlePurchaseDlg;
			
			TRDialogQueue.addDialog(_dlg);
		} else if (mode == TRCraftMode.NewFuel) {
			TRDialog _dlg = new TRDialog(" \n\n\n\n\nCraft a new " + engine.name + " Fuel Car and place in your yard for " +
					TRParts.craftCostForEngineID(engine.engineID).ToString("n0") + " parts?",
					"cancel,Yes",false);
			
			FSprite fuelImg = new FSprite("engine_" + engine.engineImg.ToString("000") + "_f");
			fuelImg.scale = 0.5f;
			fuelImg.anchorY = 0;
			fuelImg.y = 18;
			_dlg.AddChild(fuelImg);
			
			_dlg.data = new Dictionary<string, object>() {
				{"mode",mode},
				{"engine",engine}
			};
			_dlg.SignalSelection += HandlePurchaseDlg;
			
			TRDialogQueue.addDialog(_dlg);
		}
	}
	
	private void HandleCraftChoiceDlg (TRDialog dlg) {
		TRPartsInfo part = (TRPartsInfo)dlg.data;
		
		if (dlg.buttonIdx == 0) {
			TREngineInfo engine = new TREngineInfo(part.engineId,"E");
			
			// Engines whose type allows no tenders cannot get a fuel car crafted.
			if (engine.maxTenders > 0) {
				askCraft(engine,TRCraftMode.NewFuel);
			} else {
				TRDialogQueue.addDialog(new TRDialog("This train type does not have fuelcars.","Continue",false));
			}
		} else if (dlg.buttonIdx == 1) {
			askCraft(new TREngineInfo(part.engineId,"E"),TRCraftMode.NewEngine);
		}
	}
}

/*
 * Builds a full-screen main menu of eleven icon buttons in a grid four columns wide, each with a
 * text label under it, and sends each button release to the screen its label names. Each button
 * stores its index into the parallel icons and lbls arrays, and HandleMenuButton looks that label
 * back up to choose what to open. The constructor also dims buttons locked below level 2, adds
 * count badges and advances tutorial steps, and the handler repeats the matching level and
 * tutorial checks. Starting a new railroad runs in order: HandleNewRRButton opens a yard picker,
 * HandleEnginePickerSelection asks for confirmation, and HandlePurchaseDlg builds the train and
 * shows the map to place it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TRMainMenu : TRMenu
{
	
	/// <summary>
	/// Set by HandleNewRRButton to the picker it opens.
	/// </summary>
	TRYardList _yardPicker;
	
	
	/// <summary>
	/// icons and lbls are parallel: index i gives both the sprite and the label of one button.
	/// HandleMenuButton branches on the label text, so renaming a label means changing its string
	/// comparison too.
	/// </summary>
	String[] icons = new String[]{"menu_options","menu_newrr","menu_licenses","menu_stats","menu_events","menu_craft","menu_bux","menu_bank","menu_awards","menu_moregames","menu_guide"};
	String[] lbls  = new String[]{"Options","New RR","Licenses","Stats","Event","Craft","Shop","Bank","Awards","More Games","Guide"};
	
	/// <summary>
	/// Starting values only; the constructor replaces both with spacing derived from the screen
	/// size.
	/// </summary>
	float btnSpacingX		= 10.0f;
	float btnSpacingY		= 10.0f;
	
	public TRMainMenu(Dictionary<string,System.Object> args) : base(args)
	{
		TRGame.Log("MainMenu");
		
		if(TRPlayer.level >= 4)
		{
			TRTips.ShowTip(TRTip.Bank, false);
		}
		
		
		// Sized at twice the screen so the 90% opaque black covers the whole screen behind the
		// buttons.
		FSprite bg = new FSprite("white_pixel");
		bg.width = Futile.screen.width * 2;
		bg.height = Futile.screen.height * 2;
		bg.color = Color.black.CloneWithNewAlpha( 0.9f );
		AddChild(bg);
		
		int colCount = 4;
		int rowCount = 3;
		
		// Example for a 480x320 screen: spacingX is 120, spacingY is 340/4 = 85, startX is -240
		// and startY is 127.5-14 = 113.5. Dividing the height by rowCount + 1 leaves spare
		// vertical room around the three rows.
		btnSpacingX = Futile.screen.width  	/ colCount;
		btnSpacingY = (Futile.screen.height + 20)  / ( rowCount + 1);
		
		float startX =  -(colCount / 2.0f) * btnSpacingX;
		float startY =  (rowCount / 2.0f) * btnSpacingY - 14.0f;

		
		
		for(int i =0 ;i < icons.Length; i += 1)
		{
			TRButton btn = new TRButton(icons[i]);
			
						
			
			// The +0.5 centres the button in its column cell; integer division i / colCount gives
			// the row. Button 5 is column 1, row 1: x = -240 + 120*1.5 = -60, y = 113.5 - 85 =
			// 28.5.
			btn.x = startX + btnSpacingX  * ( (i % colCount) + 0.5f);
			
			btn.y = startY - btnSpacingY  * (i / colCount);
			
			
			                       
			FLabel lbl = new FLabel("silkscreen", lbls[i]);
			lbl.x = btn.x;
			// Places the label just under the icon: half the sprite height plus 4 below its
			// centre.
			lbl.y = btn.y - btn.sprite.height / 2 - 4;
			

			
			
			// The index travels with the button and is unboxed in HandleMenuButton to find the
			// label.
			btn.data = i;
			
			btn.SignalRelease += HandleMenuButton;
			
			
			
			
			AddChild(btn);
			AddChild(lbl);
			
			// The "Event" branch is only reached when TREvents.GoalsHit() is 0; otherwise the
			// Event button gets no dimming and no badge.
			if(lbls[i] == "Craft")
			{
				// Dimming mirrors HandleMenuButton, which ignores Craft below level 2.
				if(TRPlayer.level < 2)
				{
					lbl.alpha  = btn.sprite.alpha = 0.2f;
				}
				else
				{
					int cnt = TRCrates.totalCrateCount();
					if(cnt > 0)
					{
				
						FSprite badge = new FSprite("badge");
						badge.SetPosition(btn.x + btn.width/2 - 2, btn.y + btn.height/2 - 2);
						AddChild(badge);
			
						// The count is capped at 99, so 150 crates shows "99".
						FLabel newCnt = new FLabel("silkscreen",Math.Min(cnt,99) + "");
						newCnt.anchorX = 0.5f;
						newCnt.SetPosition(badge.x - 0.5f,badge.y);
						AddChild(newCnt);
					}
				}
				
				// Shows step 22 on the Craft button while step 20 is done and 22 is not, closing
				// step 21 first if it is the current step.
				if( TRTutorial.ItemComplete(TRTutorialStep.Step20) &&
					!TRTutorial.ItemComplete(TRTutorialStep.Step22))
				{
					if(TRTutorial.CurrentStep() == TRTutorialStep.Step21)
					{
						TRTutorial.Complete(TRTutorialStep.Step21);
					}
					TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step22, btn.sprite.GlobalRect()) );
				}
			}
			else if(lbls[i] == "New RR")
			{
				if(TRPlayer.level < 2)
				{
					lbl.alpha  = btn.sprite.alpha = 0.2f;
				}
				
				// Completes step 31 without checking the current step, then points step 32 at this
				// button.
				if( TRTutorial.ItemComplete(TRTutorialStep.Step30) &&
					!TRTutorial.ItemComplete(TRTutorialStep.Step32))
				{
					TRTutorial.Complete(TRTutorialStep.Step31);
					TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step32, btn.sprite.GlobalRect()) );
				}
			}
			else if(TREvents.GoalsHit() == 0 && lbls[i] == "Event")
			{
				if(TRPlayer.level < 2)
				{
					lbl.alpha  = btn.sprite.alpha = 0.2f;
				}
				else
				{
					FSprite badge = new FSprite("badge");
					badge.SetPosition(btn.x + btn.width/2 - 2, btn.y + btn.height/2 - 2);
					AddChild(badge);
		
					// Shows the deliveries still needed, capped at 99: a goal of 50 with 20
					// delivered shows 30.
					FLabel newCnt = new FLabel("silkscreen",Math.Min(TREvents.EventGoal - TREvents.TotalDelivered(),99) + "");
					newCnt.anchorX = 0.5f;
					newCnt.SetPosition(badge.x - 0.5f,badge.y);
					AddChild(newCnt);
				}
			}
			else if(lbls[i] == "Shop")
			{
				// The Shop gets a "!" badge whenever a video ad object is present.
				if(TRGame.videoAd != null)
				{
					FSprite badge = new FSprite("badge");
					badge.SetPosition(btn.x + btn.width/2 - 2, btn.y + btn.height/2 - 2);
					AddChild(badge);
		
					FLabel newCnt = new FLabel("silkscreen","!");
					newCnt.anchorX = 0.5f;
					newCnt.SetPosition(badge.x - 0.5f,badge.y);
					AddChild(newCnt);
				}
			}

			
		}
	}

	private void HandleMenuButton(TRButton btn)
	{
		int idx = (int)btn.data;
		
		TRGame.Log("Button clicked:" + lbls[idx]);
		
		
		
		if(lbls[idx] == "Craft")
		{
			// Opens Craft only at level 2 or above after tutorial steps 20 and 21; otherwise the
			// release does nothing.
			if(TRPlayer.level >= 2 && TRTutorial.ItemComplete(TRTutorialStep.Step20) && TRTutorial.ItemComplete(TRTutorialStep.Step21))
			{
				Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
				
				TRCraftMenu craftMenu = new TRCraftMenu(args);
				// Each screen is created with an empty argument dictionary and pushed onto the
				// shared menu container.
				TRGame.instance.menuContainer.addMenu(craftMenu);
			}
		}
		else if(lbls[idx] == "New RR")
		{
			if(TRPlayer.level >= 2 && TRTutorial.ItemComplete(TRTutorialStep.Step30) && TRTutorial.ItemComplete(TRTutorialStep.Step31))
			{
			
				HandleNewRRButton();
			}
		}
		else if(lbls[idx] == "Licenses")
		{
			Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
			
			TRLicenseMenu menu = new TRLicenseMenu(args);
			TRGame.instance.menuContainer.addMenu(menu);
		}
		else if(lbls[idx] == "Bank")
		{
			Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
			
			TRBankMenu menu = new TRBankMenu(args);
			TRGame.instance.menuContainer.addMenu(menu);
		}
		else if(lbls[idx] == "Options")
		{
			TRGame.Log("Load options...");
			
			Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
			
			TROptionsMenu menu = new TROptionsMenu(args);
			TRGame.instance.menuContainer.addMenu(menu);
		}
		else if(lbls[idx] == "Event")
		{
			if(TRPlayer.level >= 2)
			{
				Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
				
				TREventMenu menu = new TREventMenu(args);
				TRGame.instance.menuContainer.addMenu(menu);
			}
		}
		else if(lbls[idx] == "Awards")
		{
			Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
			
			TRAchievementsList menu = new TRAchievementsList(args);
			TRGame.instance.menuContainer.addMenu(menu);
		}
		else if(lbls[idx] == "Stats")
		{
			Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
			
			TRStatsMenu menu = new TRStatsMenu(args);
			TRGame.instance.menuContainer.addMenu(menu);
		}
		else if(lbls[idx] == "Shop")
		{
			// Without loaded products, this press only starts a product query instead of opening
			// the shop.
			if(TRGame.instance.CheckIAPProductsLoaded())
			{
				Dictionary<string,System.Object> args = new Dictionary<string, System.Object> ();
				
				TRShopMenu menu = new TRShopMenu(args);
				TRGame.instance.menuContainer.addMenu(menu);
			}
			else
			{
				TRShopMenu.queryProducts();
			}
		}
		else if(lbls[idx] == "Guide")
		{
			Application.OpenURL("market://details?id=com.pocketgamerguides.ptguide");
		}
		else if(lbls[idx] == "More Games")
		{
			// Passes the current platform name as a query parameter.
			Application.OpenURL("http://www.velrebex.com/moregames.php?platform="+Application.platform.ToString());
		}
		else if(lbls[idx] == "Get Bux")
		{
			TRDialogQueue.addDialog(new TRDialog("IAP Disabled for beta testing!", "Continue",false,TRDlgEffect.Breakdown));
		}

	}
	
	/// <summary>
	/// Receives the engine yard picked in the yard list. The yard rides along in dlg.data for
	/// HandlePurchaseDlg, and in the "No,Yes" buttons index 1 is Yes.
	/// </summary>
	private void HandleEnginePickerSelection(TRYardInfo yardInfo)
	{

		TREngineInfo engine = new TREngineInfo(yardInfo.engineID,"E");
		
		TRDialog dlg = new TRDialog("Start a new railroad with a " + engine.name + " Train for " + TRGame.newRRCost().ToString("n0") + " coins?", "No,Yes", false, TRDlgEffect.None);
		
		dlg.data = yardInfo;
		
		dlg.SignalSelection += HandlePurchaseDlg;
		
		if(!TRTutorial.ItemComplete(TRTutorialStep.Step34))
		{			
			// While step 34 is open, credits exactly the amount HandlePurchaseDlg later compares
			// against coins.
			TRPlayer.coins += TRGame.newRRCost();
			
			TRTutorial.Complete(TRTutorialStep.Step33);
			
			TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step34, dlg.ButtonWithIndex(1).sprite.GlobalRect()) );
		}
		
		
		TRDialogQueue.addDialog(dlg);
	}
	
	/// <summary>
	/// Wired to every city-selection dialog from HandlePurchaseDlg, so it starts map tutorial 36
	/// whenever that dialog is answered.
	/// </summary>
	public void HandleTutorialDlg(TRDialog dlg)
	{
		TRGame.instance._mapPage.startTut36();
	}
	public void HandlePurchaseDlg(TRDialog dlg)
	{
		// Index 0 is "No".
		if(dlg.buttonIdx == 0)
			return;
		
		TRYardInfo yard = (TRYardInfo)dlg.data;
		
		int cost = TRGame.newRRCost();
		
		// The cost is read again here rather than taken from the prompt text.
		if(cost > TRPlayer.coins)
		{
			TRDialog newDlg = new TRDialog("You do not have enough coins to start a new railroad.","ok",false,TRDlgEffect.None);
			TRDialogQueue.addDialog(newDlg);
		}
		else
		{
			TREngineInfo engine = new TREngineInfo(yard.engineID,"E");
			
			Dictionary<string,System.Object> trainBook = new Dictionary<String, System.Object>();
			
			
			// The new ID is one more than the highest existing ID: with IDs 1, 2 and 5 it is 6,
			// and with no trains it is 1.
			int maxID = 0;
			for (int i = 0; i < TRPlayer.trains.Count; i ++)
			{
				if(TRPlayer.trains[i].trainID > maxID)
				{
					maxID = TRPlayer.trains[i].trainID;
				}
			}
			
			trainBook["id"] 		= maxID + 1;
			trainBook["engineId"] 	= engine.engineID;
			trainBook["numTrips"] 	= 0;
			trainBook["fuel"] 		= 0;
			trainBook["last"] 		= 0;
			
			
			TRTrainInfo train = new TRTrainInfo(trainBook);
			
			
			// Menus are cleared and the close button hidden before the map opens with the train to
			// place.
			TRGame.instance.menuContainer.dismissAllMenus();
			TRGame.instance.gameHud.hideClose(null);
			
			Dictionary<String, System.Object> param = new Dictionary<String, System.Object>();
			
			param["placeTrain"] = train;
			
			TRGame.instance.showMap(param);
			
			// Close first hides the map, then hides the close button; each purchase adds these
			// handlers again.
			TRGame.instance.gameHud.SignalClose += TRGame.instance.hideMap;
			
			TRGame.instance.gameHud.SignalClose += TRGame.instance.gameHud.hideClose;
			
			TRDialog dialog = new TRDialog("Select the city to start your new railroad in!", "Continue", false, TRDlgEffect.None);
			
			
			if(!TRTutorial.ItemComplete(TRTutorialStep.Step35))
			{
				
				TRTutorial.Complete(TRTutorialStep.Step34);

				TRTutorial.Show( new TRTutorialItem(TRTutorialStep.Step35, dialog.ButtonWithIndex(0).sprite.GlobalRect()) );
			}
			
			
			
			
			dialog.SignalSelection += HandleTutorialDlg;
			
			TRDialogQueue.addDialog(dialog);
		}
		
		
		
	}
	
	/// <summary>
	/// Opens a picker limited to engine yards; the pick goes to HandleEnginePickerSelection.
	/// </summary>
	private void HandleNewRRButton()
	{		
		Dictionary<String, System.Object> cmdBook = new Dictionary<String, System.Object>();
		
		cmdBook["typeFilter"] = TRYardType.engine;
		
		cmdBook["title"] = "Select an engine from your yard";
		
		TRYardList yardPicker = new TRYardList(cmdBook);
		
		_yardPicker = yardPicker;
		
		yardPicker.SignalYardPick += HandleEnginePickerSelection;
		
		TRGame.instance.menuContainer.addMenu(yardPicker);
		
	}

}

/*
 * Shows a grid of region license buttons on a black backdrop, with a title counting owned licenses
 * and a price line. Clicking a button either reports the license as owned or opens a cancel/buy
 * dialog that carries the button. Choosing buy either queues a shortfall dialog, or deducts coins,
 * records the region in TRPlayer.licences, swaps the button to its unlocked sprite, refreshes the
 * count and may complete an achievement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TRLicenseMenu : TRMenu
{
	FLabel titleLbl;
	int licenseCost = 50000;
	string[] regions = new string[] {"North America","Europe","Asia","South America","Africa", "Oceania"};
	
	public TRLicenseMenu(Dictionary<string,object> args) : base(args)
	{
		FSprite bg = new FSprite("white_pixel");
		bg.width = Futile.screen.width*2;
		bg.height = Futile.screen.height*2;
		bg.color = Color.black;
		AddChild(bg);
		
		int xcount = 3;
		int ycount = 2;
		
		// Three columns and three vertical slots for two rows; e.g. xStart is -1.5 xStep, so
		// column centres land at -xStep, 0 and +xStep.
		float xStep = Futile.screen.width/xcount;
		float yStep = Futile.screen.height/(ycount+1);
		float xStart = -xcount/2f*xStep;
		float yStart = ycount/2f*yStep-15;
		
		int unlocked = 0;
		
		for(int i=0;i<regions.Length; i++){
			bool unlockedRegion = TRPlayer.licences.ContainsKey(regions[i]);
			if(unlockedRegion){
				unlocked++;
			}		
			// Spaces are stripped, so "North America" unowned becomes
			// "license_NorthAmerica_locked".
			string spriteStr = "license_"+regions[i].Replace(" ",String.Empty) + (unlockedRegion?String.Empty:"_locked");
			TRButton b = new TRButton(spriteStr);
			b.data = regions[i];
			b.SignalRelease += this.HandleLicenseBtn;
			b.x = xStart + xStep*((i%xcount)+.5f);
			// Integer division picks the row: i=4 gives column 1, row 1, one yStep below yStart.
			b.y = yStart - yStep*(int)(i/xcount);
			AddChild(b);
		}
		
		FSliceSprite titleBar = new FSliceSprite("title_bar",Futile.screen.width,14, 0, 1, 0, 1);
		titleBar.anchorY = 1;
		titleBar.y = Futile.screen.halfHeight;
		AddChild(titleBar);
		
		// Counts every key in licences, not only the listed regions.
		titleLbl = new FLabel("silkscreen",TRPlayer.licences.Keys.Count + " of " +regions.Length + " licenses");
		titleLbl.y = Futile.screen.halfHeight - 7;
		titleLbl.color = new Color(69/255f,56/255f,34/255f);
		AddChild(titleLbl);
		
		string str = licenseCost.ToString("n0") + " coins per license";
		if(unlocked == regions.Length)
			str = "Your railroads can operate world-wide, congratulations!";
		
		FLabel label = new FLabel("silkscreen", str);
		label.y = -50;
		AddChild(label);
	}
	
	void HandleLicenseDlg(TRDialog dlg){
		TRButton licBtn = (TRButton)dlg.data;
		string region = (string)licBtn.data;
		// Any selection other than index 1 does nothing.
		if(dlg.buttonIdx == 1){
			// Buying needs coins of at least licenseCost; equal coins succeed and leave zero.
			if(licenseCost > TRPlayer.coins){
				int more = licenseCost - TRPlayer.coins;
				TRDialog newdlg = new TRDialog("You need " + more.ToString("n0") + " more coins to buy this license.", "Get Coins,OK");
				newdlg.SignalSelection += TRGame.getCoins;
				TRDialogQueue.addDialog(newdlg);
			} else {
				TRPlayer.coins -= licenseCost;
				TRPlayer.licences[region] = true;
				TRDialog newdlg = new TRDialog("Congratulations, you now have a license to operate railroads in " + region + "!", "Continue", false, TRDlgEffect.Confetti);
				TRDialogQueue.addDialog(newdlg);
				licBtn.sprite.SetElementByName("license_" + region.Replace(" ", String.Empty));
				titleLbl.text = TRPlayer.licences.Keys.Count + " of " + regions.Length + " licenses" ;
				
				// The 6 matches the six entries in regions.
				if(!NBAchievement.IsComplete(TRAchievementType.FullyLicensed) && TRPlayer.licences.Keys.Count == 6)
					NBAchievement.Complete(TRAchievementType.FullyLicensed, 100);
			}
		} 
	}
	
	void HandleLicenseBtn(TRButton btn){
		string region = (string)btn.data;
		if(TRPlayer.licences.ContainsKey(region))
			TRDialogQueue.addDialog(new TRDialog("You already own the license for " + region, "continue"));
		else {
			TRDialog newdlg = new TRDialog("Purchase a license to operate railroads in " + region + " for " + licenseCost.ToString("n0") + " coins?", "cancel,buy");
			newdlg.SignalSelection += HandleLicenseDlg;
			// The button travels with the dialog so the handler can read its region and update its
			// sprite.
			newdlg.data = btn;
			TRDialogQueue.addDialog(newdlg);
		}
	}
}

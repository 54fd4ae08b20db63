/*
 * Builds a full-screen options menu with a black backdrop, title bar, version label and buttons
 * that toggle music, sound effects and notifications, start Google Play sign-in and delete the
 * save. Each toggle handler flips its stored setting, then restyles its own button from the new
 * value, with the jobs-button sprite meaning on and the traininfo-button sprite meaning off.
 * Deleting goes through two queued confirmation dialogs, and only confirming both clears the prefs
 * and resets the player data.
 */
using System.Collections.Generic;
using UnityEngine;


public class TROptionsMenu : TRMenu
{
	
	
	public TROptionsMenu (Dictionary<string, object> args) : base(args)
	{
		
		
		FSprite bg = new FSprite("white_pixel");
		// Double the screen size, so the backdrop still covers the whole screen around this menu's
		// origin.
		bg.width = Futile.screen.width * 2;
		bg.height = Futile.screen.height * 2;
		bg.color = Color.black;
		AddChild(bg);
		
		
		FSliceSprite sprite;
		
		sprite = new FSliceSprite("title_bar",Futile.screen.width,14,0,1,0,1);
		sprite.anchorY = 1;
		sprite.y = Futile.screen.halfHeight;
		
		AddChild(sprite);
		
		FLabel lbl = new FLabel("silkscreen","options");
		// The bar hangs 14 units down from the top edge, so halfHeight - 7 puts the label in its
		// vertical middle.
		lbl.y = Futile.screen.halfHeight - 7;
		lbl.color = new Color(69/255.0f,56/255.0f,34/255.0f);
		AddChild(lbl);
		
		
		FLabel version = new FLabel("silkscreen","ver " + TRGame.version);
		version.anchorX = version.anchorY = 0;
		version.color = Color.gray;
		version.x = -Futile.screen.halfWidth + 2;
		version.y = -Futile.screen.halfHeight + 14;
		AddChild(version);
	
	
		bool musicOn = !NBSoundManager.isMusicMuted;

		
		TRButton btn = new TRButton(musicOn ? "station_focus_jobs_button" : "station_focus_traininfo_button");
		btn.AddLabel("silkscreen","Music " + (musicOn ? "on" : "off"), Color.white);
		btn.label.x -= 2;
		btn.SignalRelease += HandleMusicBtn;
		btn.x = -Futile.screen.halfWidth / 2;
		btn.y = Futile.screen.halfHeight - 40;
		AddChild(btn);
		
		
		
		TRButton gsync = new TRButton("google");
		gsync.scale = Futile.displayScaleInverse;
		gsync.SignalRelease += HandleGSyncBtn;
		gsync.x = gsync.width * gsync.scale / 2;
		gsync.y = Futile.screen.halfHeight - 40;
		// Added only while signed out; after a successful sign-in HandleGSyncBtn removes it again.
		if(!Social.localUser.authenticated)
			AddChild(gsync);
		
		bool sfxOn = !NBSoundManager.isSFXMuted;

		
		TRButton sfxBtn = new TRButton(sfxOn ? "station_focus_jobs_button" : "station_focus_traininfo_button");
		sfxBtn.AddLabel("silkscreen","sfx " + (sfxOn ? "on" : "off"), Color.white);
		sfxBtn.label.x -= 2;
		sfxBtn.SignalRelease += HandleSfxBtn;
		sfxBtn.x = -Futile.screen.halfWidth / 2;
		sfxBtn.y = btn.y - 30;
		AddChild(sfxBtn);
		
		
		
		TRButton delBtn = new TRButton("station_focus_traininfo_button");
		delBtn.AddLabel("silkscreen","delete", Color.white);
		delBtn.label.x -= 2;
		delBtn.SignalRelease += HandleDeleteBtn;
		delBtn.x = btn.x;
		delBtn.y = -Futile.screen.halfHeight + 60;
		AddChild(delBtn);
		
		// A missing key reads as 1, so notifications count as on until the player turns them off.
		bool notif = PlayerPrefs.GetInt("Android_Notifs", 1) == 1;
		TRButton nBtn = new TRButton(notif ? "station_focus_jobs_button" : "station_focus_traininfo_button");
		nBtn.AddLabel("silkscreen", notif ? "on" : "off", Color.white);
		nBtn.label.x -= 2;
		nBtn.SignalRelease += HandleAndroidNotifBtn;
		// Reuses the Google button's x so this right-hand column lines up, even when that button
		// was not added.
		nBtn.x = gsync.width * gsync.scale / 2;
		nBtn.y = delBtn.y;
		AddChild(nBtn);
		
		FLabel notifLbl = new FLabel("silkscreen","Notifications:");
		notifLbl.anchorX = 0;
		// Places the caption just above the button, starting slightly left of its left edge.
		notifLbl.x = nBtn.x - nBtn.width / 2 - 3;
		notifLbl.y = nBtn.y + nBtn.height / 2 + 6;
		AddChild(notifLbl);
		
		// The gift code line appears only when the player has one.
		if(TRPlayer.giftID != null)
		{
			FLabel gift = new FLabel("silkscreen","Gift Code: " + TRPlayer.giftID);
			gift.y = -Futile.screen.halfHeight + 14;
			gift.anchorY = 0;
			AddChild(gift);
		}
		
	}
	
	private void HandleMusicBtn(TRButton btn)
	{
		// Flip first, then read the new value back so the sprite, label and playback all follow
		// the same state.
		NBSoundManager.isMusicMuted = !NBSoundManager.isMusicMuted;
		
		bool musicOn = !NBSoundManager.isMusicMuted;
		
		btn.sprite.SetElementByName(musicOn ? "station_focus_jobs_button" : "station_focus_traininfo_button");
		btn.label.text = "Music " + (musicOn ? "on" : "off");
		
		if(NBSoundManager.isMusicMuted)
		{
			NBSoundManager.StopMusic();
		}
		else
		{
			NBSoundManager.PlayMusicTrack(-1);
		}
		
	}
	
	private void HandleGSyncBtn(TRButton btn)
	{
		if(!Social.localUser.authenticated)
		{
			
			Social.localUser.Authenticate(delegate(bool success) {
				// On failure nothing is stored and the button stays so the player can try again.
				if(!success) return;
				
				PlayerPrefs.SetInt("Google_Play",1);
				
				TRGame.instance.HandlePlayAuth();
				
				// The captured btn is the Google button that was tapped, so it disappears once
				// sign-in succeeds.
				RemoveChild(btn);
			});
		}
	}
	
	private void HandleAndroidNotifBtn(TRButton btn)
	{
		// Uses the same default of 1 as the constructor, so an unset key toggles from on to off.
		bool btnOn = PlayerPrefs.GetInt("Android_Notifs", 1) == 1;
		
		
		if(btnOn)
		{	
			PlayerPrefs.SetInt("Android_Notifs",0);
		}
		else
		{
			PlayerPrefs.SetInt("Android_Notifs",1);
		}

		
		// Flip the local copy so the styling shows the value just stored.
		btnOn = !btnOn;
		
		btn.sprite.SetElementByName(btnOn ? "station_focus_jobs_button" : "station_focus_traininfo_button");
		btn.label.text = btnOn ? "on" : "off";
	}
	
	private void HandleiCloudBtn(TRButton btn)
	{
		bool btnOn = !PlayerPrefs.HasKey("iCloud_sync");

		
		if(btnOn)
		{	
			PlayerPrefs.SetInt("iCloud_sync",1);
		}
		else
		{			
			PlayerPrefs.DeleteKey("iCloud_sync");
		}
		
		btnOn = !btnOn;
		
		btn.sprite.SetElementByName(btnOn ? "station_focus_jobs_button" : "station_focus_traininfo_button");
		btn.label.text = " iCloud " + (btnOn ? "on" : "off");
	}
	
	private void HandleSfxBtn(TRButton btn)
	{
		NBSoundManager.isSFXMuted = !NBSoundManager.isSFXMuted;
		
		bool sfxOn = !NBSoundManager.isSFXMuted;
		
		btn.sprite.SetElementByName(sfxOn ? "station_focus_jobs_button" : "station_focus_traininfo_button");
		btn.label.text = "SFX " + (sfxOn ? "on" : "off");
		
		if(NBSoundManager.isSFXMuted)
		{
			// Only muting acts on playback; unmuting starts nothing here.
			NBSoundManager.StopLoop();
		}
		
	}
	
	private void HandleDeleteDlg2(TRDialog dlg)
	{
		// Index 1 matches the second caption, Reset, so Cancel leaves everything as it is.
		if(dlg.buttonIdx == 1)
		{
			TRGame.Log("DELETING PLAYER PREFS");
			// Wipes every stored pref first, then has the player data reset the running game.
			P31Prefs.removeAll();
			
			TRGame.instance.playerData.HandleGameReset();
			
		}
	}
	
	private void HandleDeleteDlg1(TRDialog dlg)
	{
		if(dlg.buttonIdx == 1)
		{
			// The second dialog is queued only after the first one is confirmed, so both must be
			// accepted before anything is deleted.
			TRDialog dlg2 = new TRDialog("Seriously? You want to start the whole game over?","Cancel,Reset",false,TRDlgEffect.Breakdown);
			dlg2.SignalSelection += HandleDeleteDlg2;
			TRDialogQueue.addDialog(dlg2);
		}
	}
	
	private void HandleDeleteBtn(TRButton btn)
	{
		
		TRDialog dlg = new TRDialog("Are you positive you want to delete your game? You will lose all purchased bux and crates!!!","Cancel,Delete",false,TRDlgEffect.Breakdown);
		dlg.SignalSelection += HandleDeleteDlg1;
		TRDialogQueue.addDialog(dlg);
		
		
	}
	
}

/*
 * Shows the current daily event on a black full-screen menu with a title bar, the event story
 * word-wrapped to fit, a half-scale job car built from the event data, the delivery goal, and a
 * green progress line. All values are read from TREvents in the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

public class TREventMenu : TRMenu {

	public TREventMenu(Dictionary<string,object> args) : base(args) {
		
		FSprite bg = new FSprite("white_pixel");
		bg.width = Futile.screen.width*2.0f;
		bg.height = Futile.screen.height*2.0f;
		bg.color = Color.black;
		AddChild(bg);
		
		TREvents.CurrentEvent();
		
		FSliceSprite titleBg = new FSliceSprite("title_bar",Futile.screen.width,14.0f,0.0f,1.0f,0.0f,1.0f);
		titleBg.anchorY = 1.0f;
		titleBg.y = Futile.screen.halfHeight;
		AddChild(titleBg);
		
		FLabel title = new FLabel("silkscreen","daily event");
		title.y = Futile.screen.halfHeight-7.0f;
		title.color = new Color(0.27058825f,0.21960784f,0.13333334f);
		AddChild(title);
		
		FLabel storyLbl = new FLabel("silkscreen",string.Empty);
		string story = TREvents.CurrentStory();
		// Greedy word wrap: each word is appended to a scratch label and its quads are rebuilt to
		// measure the width. If the text is wider than 1.5 half-widths, three quarters of the
		// screen, that word starts a new line instead.
		string[] words = story.Split(' ');
		
		// A one-word or empty story needs no wrapping.
		if(words.Length <= 1) {
			storyLbl.text = story;
		} else {
			FLabel wrapLbl = new FLabel("silkscreen",string.Empty);
			
			for(int i = 0; i < words.Length; i++) {
				string thisWord = words[i];
				if(i == 0) {
					wrapLbl.text = thisWord;
				} else {
					string prevText = wrapLbl.text;
					wrapLbl.text = wrapLbl.text + " " + thisWord;
					wrapLbl.CreateTextQuads();
					if(wrapLbl.textRect.width*storyLbl.scale > 1.5*Futile.screen.halfWidth) {
						wrapLbl.text = prevText + "\n" + thisWord;
					}
				}
			}
			
			storyLbl.text = wrapLbl.text;
		}
		storyLbl.anchorY = 1.0f;
		storyLbl.y = title.y-14.0f;
		AddChild(storyLbl);
		
		int fromCityId = TREvents.eventCityId;
		int toCityId = fromCityId;
		// The event job starts and ends in the event city.
		TRJobInfo job = new TRJobInfo(TREvents.CurrentEvent().jobcar,fromCityId,toCityId,1,TRJobType.Standard,234);
		
		// The type is set before the car is built from this job, so the car sees the changed type.
		if(TREvents.CurrentEvent().costume != null) {
			job.type = "p";
		}
		
		TRCar car = new TRCar(job, 0);
		car.addImg();
		car.addPassengers();
		car.scale = 0.5f;
		car.x = (car.wheels.width*car.scale)/2.0f;
		car.y = -12.0f;	
		AddChild(car);
				
		FSliceSprite bottomBarBg = new FSliceSprite("station_focus_bottom_bg",Futile.screen.width,28.0f,0.0f,3.0f,0.0f,3.0f);
		bottomBarBg.anchorY = 0.0f;
		bottomBarBg.y = -Futile.screen.halfHeight + 13.0f;
		AddChild(bottomBarBg);
		
		FLabel goalLbl = new FLabel("silkscreen","Deliver " + TREvents.EventGoal + " jobs and earn a\nspecial train crate and bux!");
		goalLbl.y = car.y-16.0f;
		AddChild(goalLbl);
		
		string goalStr = TREvents.DeliveredTowardsNextGoal() + "/" + TREvents.EventGoal + " jobs delivered\nTime Left: " + NBUtils.secondsToString(TREvents.SecondsRemaining());
		// Once any goal has been hit, a completion message replaces the progress count and timer.
		if(TREvents.GoalsHit() > 0) {
			goalStr = "You've completed the event!\nCheck back tomorrow for a new one!";
		}
		
		FLabel progressLbl = new FLabel("silkscreen",goalStr);
		progressLbl.color = Color.green;
		progressLbl.y = bottomBarBg.y+12.0f;
		AddChild(progressLbl);
	}
}

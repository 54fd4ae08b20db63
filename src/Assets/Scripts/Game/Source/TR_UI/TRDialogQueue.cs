/*
 * Keeps a static first-in, first-out queue of TRDialogs and shows one at a time as a child of the
 * single instance, over a dimming background that fades in with each dialog. addDialog shows a
 * dialog at once when none is current; removing the current one fades it out, clears it and shows
 * the next. The static methods go through instance, so a TRDialogQueue must be constructed before
 * any dialog is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TRDialogQueue : FContainer
{
	/// Member
	private FSprite bg;

	/// Static member
	public static TRDialogQueue instance;

	/// Public Methods
	public TRDialogQueue()
	{
		// The static methods use the most recently constructed queue.
		instance = this;
	}

	private static List<TRDialog> _dlgs = new List<TRDialog>();
	private static TRDialog _currentDlg = null;

	// Display a simple message
	public static void Dlg(string msg)
	{
		addDialog(new TRDialog(msg, "continue"));
	}

	// Draw the next dialog box in the queue
	public static void popNextDialog()
	{
		instance.addBG();

		if(_dlgs.Count > 0)
		{
			if(instance.bg.isVisible == false)
			{
				instance.bg.isVisible = true;
			}
			instance.bg.alpha = 0;
			Go.to(instance.bg, 0.15f, new TweenConfig().floatProp("alpha", 1.0f).setDelay(0.0f));

			_currentDlg = _dlgs[0];
			_dlgs.RemoveAt(0);
			if (_currentDlg.shouldPop){
				_currentDlg.scale = 0.0f;
				_currentDlg.popping ();
				// Captured so that the completion callback reaches this dialog even after
				// _currentDlg changes.
				TRDialog popDlg = _currentDlg;
				Go.to(_currentDlg, 0.15f, new TweenConfig().floatProp("scale",1.0f).setDelay(0.0f).onComplete((AbstractTween c)=>{
					popDlg.popDone();
				}));
			}

			instance.AddChild(_currentDlg);
		}
		else
		{
			// An empty queue hides the dimmer.
			instance.bg.isVisible = false;
		}
    }

	// Create the background dimming sprite
	public void addBG()
	{
		if(instance.bg == null)
		{
			instance.bg = new FSprite("white_pixel");
			instance.bg.width = Futile.screen.width * 2;
			instance.bg.height = Futile.screen.height * 2;
			instance.bg.color = Color.black.CloneWithNewAlpha(0.75f);
			instance.bg.isVisible = false;

			instance.AddChild(instance.bg);
		}
    }

	// Access to the current dialog being displayed
	public static TRDialog currentDialog()
	{
		return _currentDlg;
	}

	// Add a dialog to the queue
	public static void addDialog(TRDialog dlg)
	{
		_dlgs.Add(dlg);
		// While a dialog is current, new ones wait in the list until removeCurrentDialog shows
		// them.
		if(_currentDlg == null)
			popNextDialog();
	}

	// Remove the current dialog
	public static void removeCurrentDialog()
	{
		// _currentDlg stays set during the 0.1-second fade, so dialogs added in the meantime are
		// queued instead of shown over it.
		Go.to(_currentDlg, 0.1f, new TweenConfig().floatProp("alpha", 0).setDelay(0.0f).onComplete((AbstractTween c)=>{
			instance.RemoveChild(_currentDlg);

			_currentDlg = null;
			
			popNextDialog();
		}));
	}

	// Remove the specified dialog
	public static void removeDialog(TRDialog dlg)
	{
		// A dialog still waiting is simply dropped; the current one is faded out if it popped in,
		// or removed at once otherwise.
		if(_dlgs.Contains(dlg))
		{
			_dlgs.Remove(dlg);
		}
		else if(_currentDlg != null && _currentDlg == dlg) {

			if (_currentDlg.shouldPop){
				removeCurrentDialog();
			}
			else{
				instance.RemoveChild(_currentDlg);
				
				_currentDlg = null;
				
				popNextDialog();
			}
		}
	}
}

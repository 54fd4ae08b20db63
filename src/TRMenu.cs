/*
 * Base class for menus: a Futile container that registers as a single-touch target while on stage
 * and unregisters when removed. The virtual lifecycle and touch hooks do nothing unless a subclass
 * overrides them.
 */
using System;
using System.Collections.Generic;

public class TRMenu : FContainer, FSingleTouchableInterface
{
	
	public TRMenu (Dictionary<string,System.Object> args)
	{
	}
	
	public virtual void Start()
	{
	}
	
	public virtual void Update()
	{
	}
	
	public virtual void GameClosing()
	{
	}
	
	public virtual void goBack()
	{
		
	}
	
	
	
	/// <summary>
	/// Registration comes before the base call, and removal below mirrors it.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		Futile.touchManager.AddSingleTouchTarget(this);
		
		base.HandleAddedToStage ();
	}
	
	public override void HandleRemovedFromStage()
	{
		Futile.touchManager.RemoveSingleTouchTarget(this);
				
		base.HandleRemovedFromStage();
	} 
	
	/// <summary>
	/// Returning true claims every touch that begins on an open menu unless a subclass overrides
	/// this.
	/// </summary>
	public virtual bool HandleSingleTouchBegan(FTouch touch)
	{
		return true;
	}
	
	public virtual void HandleSingleTouchMoved(FTouch touch)	
	{
		
	}
	
	public virtual void HandleSingleTouchEnded(FTouch touch)
	{
		
	}
	
	public virtual void HandleSingleTouchCanceled(FTouch touch)
	{
		
	}
	

}

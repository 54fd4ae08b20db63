/*
 * Keeps a stack of menus drawn as children of this container, newest last. Adding one shows the
 * HUD close button and, if back is allowed, hooks goBack to it; goBack pops one menu and hides the
 * button once none remain.
 */
using System;
using System.Collections.Generic;
using Random=System.Random;

public class TRMenuContainer : FContainer
{
	public List<TRMenu> _menus = new List<TRMenu>();
	public TRMenuContainer ()
	{
	}
	
	public void addMenu(TRMenu menuItem,bool allowBack = true)
	{
		TRGame.instance.gameHud.showClose();
		
		if(allowBack)
		{
			TRGame.instance.gameHud.SignalClose += goBack;
		}
		
		AddChild(menuItem);
		
		_menus.Add(menuItem);
	}
	
	/// <summary>
	/// Static shortcut to the list on the game's shared container.
	/// </summary>
	static public List<TRMenu> menus {
		get {
			return TRGame.instance.menuContainer._menus;
		}
	}
	
	public void remMenu(TRMenu menuItem)
	{
		RemoveChild(menuItem);
		
		_menus.Remove(menuItem);
	}
	
	public void dismissAllMenus()
	{
		RemoveAllChildren();
		
		_menus.Clear();
		
		TRGame.instance.gameHud.hideClose(null);
		
		TRGame.instance.gameHud.SignalClose -= goBack;
	}
	
	public void goBack(TRButton btn)
	{
		if(_menus.Count > 0)
		{
			remMenu(_menus.GetLastObject());
			
			if(_menus.Count == 0)
			{
				TRGame.instance.gameHud.hideClose(null);
				
				TRGame.instance.gameHud.SignalClose -= goBack;
			}
		}
		
	}
	
}

/*
 * Represents a list row holding an object and a hit rectangle centred on its own origin. It can
 * also have a background scaled to the row width and a right-anchored error overlay that flashes
 * and fades. drawItem hands the row to SignalDrawItem listeners to fill in.
 */
using System;
using UnityEngine;

public class TRListItem : FContainer
{
	public event Action<TRListItem> SignalDrawItem;
	public Vector2 touchPoint;

	private FSprite _img;
	private FSprite _errImg;

	public object itemObj, itemLbl;
	public Rect itemRect = new Rect();


	public TRListItem(string bgImage, object _itemObj, float iWidth = 0)
	{
		// A width of 0 means the full screen width.
		if(iWidth == 0)
		{
			iWidth = Futile.screen.width;
		}

		_img = new FSprite(bgImage);
		// Stretches only horizontally, e.g. a 100-wide image in a 320-wide row gets scaleX 3.2.
		_img.scaleX = iWidth / _img.width;
		this.AddChild(_img);

		itemRect.x = -iWidth / 2;
		itemRect.y = -_img.height / 2;
		itemRect.width = iWidth;
		itemRect.height = _img.height;

		itemObj = _itemObj;
	}
	
	public TRListItem(Rect _itemRect, object _itemObj)
	{
		itemRect = _itemRect;

		itemObj = _itemObj;
	}

	public Rect GlobalRect()
	{
		Rect ret = itemRect;
		Vector2 p = NBUtils.globalPosition(this);
		
		// Keeps the local size but recentres the rectangle on the row's global position.
		ret.x = p.x - itemRect.width/2;
		ret.y = p.y - itemRect.height/2;
		
		return ret;
	}

	public void drawItem()
	{
		if(SignalDrawItem != null)
		{
			SignalDrawItem(this);
		}
	}

	public void addErrorBG(string errorBG)
	{
		// Created once and hidden at alpha 0; triggerError shows it and fades it out over 0.5
		// seconds, and does nothing if this method was never called.
		if(_errImg == null)
		{
			_errImg = new FSprite(errorBG);
			_errImg.anchorX = 1; // right-align
			_errImg.alpha = 0;
			this.AddChild(_errImg);
		}
	}

	public void triggerError()
	{
		if(_errImg != null)
		{
			_errImg.alpha = 1;
			Go.to(_errImg, 0.5f, new TweenConfig().floatProp("alpha", 0));
		}
	}

	public void swapBg(string newImg){
		_img.element = Futile.atlasManager.GetElementWithName(newImg);
	}
}

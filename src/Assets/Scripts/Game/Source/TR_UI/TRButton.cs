/*
 * A touchable button for the Futile framework, drawn as a sprite, that registers itself as a
 * single-touch target while on stage and unregisters when removed. A touch that begins inside the
 * background's texture rect shows the pressed look, plays the sound and fires SignalPress. Moves
 * inside that rect grown by expansionAmount keep the pressed look, and moves outside it restore
 * the up look. When the touch ends, the up look returns and SignalRelease or SignalReleaseOutside
 * fires, depending on the grown rect; a cancel always fires SignalReleaseOutside. An optional
 * label stays centered on the background as the anchors change.
 */
using System;
using UnityEngine;

public class TRButton : FContainer, FSingleTouchableInterface
{
	// Signals
	public event Action<TRButton> SignalPress;							// Action - normal
	public event Action<TRButton> SignalRelease;						// Action - trigger
	public event Action<TRButton> SignalReleaseOutside;					// Action - canceled
	
	protected FAtlasElement _upElement;
	protected FAtlasElement _downElement;
	protected FSprite _bg;
	
	// Sounds
	protected string _soundName;
	
	// Colors
	protected Color _downColor = new Color(0.5f, 0.5f, 0.5f);
	protected Color _upColor = new Color(1.0f, 1.0f, 1.0f);

	
	// Added this for button for label tracking
	protected FLabel _label;
	/// <summary>
	/// The anchors are kept here so that the label position can be recomputed whenever they change;
	/// 0.5 centers the sprite on the container's origin.
	/// </summary>
	private float _anchorX = 0.5f, _anchorY = 0.5f;
	
	// Give the click spot a bit more buffering
	public float expansionAmount = 10.0f;
	
	/// <summary>
	/// downElementName may be null; the button then shows a press by tinting _bg with _downColor
	/// instead of swapping its element.
	/// </summary>
	public TRButton(string upElementName, string downElementName, string soundName)
	{        
		this._upElement = Futile.atlasManager.GetElementWithName(upElementName);
		this._downElement = null;
		
		if(downElementName != null)
		{     
			this._downElement = Futile.atlasManager.GetElementWithName(downElementName);
		}

		this._bg = new FSprite(this._upElement.name);
		this._bg.anchorX = this._anchorX;
		this._bg.anchorY = this._anchorY;
		this._bg.color = _upColor;
		this.AddChild(this._bg);
		
		// Sound
		this._soundName = soundName;
	}

	public TRButton(string upImage, string downImage):this(upImage, downImage, "menuClick"){}
	public TRButton(string upImage):this(upImage, null, "menuClick"){}

	public FSprite sprite {
		get { 
			return _bg;
		}
	}

	// Added this for button for label tracking
	public float anchorX {
		get { 
			return _anchorX; 
		}
		set { 
			_anchorX = value;
			_bg.anchorX = _anchorX;
			
			if(_label != null){
				// Places the label at the background's center; for example, width 100 and anchorX
				// 0 give x = 50, the middle of a sprite spanning 0 to 100.
				_label.x = -_anchorX*_bg.width + _bg.width/2.0f;
			}
		}
	}
	
	// Added this for button for label tracking
	public float anchorY {
		get { 
			return _anchorY; 
		}
		set { 
			_anchorY = value;
			_bg.anchorY = _anchorY;
			
			if(_label != null){
				_label.y = -_anchorY*_bg.height + _bg.height/2.0f;
			}
		}
	}
	
	public float width {
		get { 
			return _bg.width; 
		}
	}
	
	public float height {
		get { 
			return _bg.height; 
		}
	}
	/// <summary>
	/// Any previous label is removed first, so the button holds at most one label.
	/// </summary>
	public void AddLabel(string fontName, string text, Color color)
	{
		if(_label != null){
			this.RemoveChild(_label);
		}

		_label = new FLabel(fontName, text);
		this.AddChild(_label);
		
		_label.color = color;
		
		_label.anchorX = _label.anchorY = 0.5f;
		_label.x = -_anchorX * _bg.width + _bg.width / 2.0f;
		_label.y = -_anchorY * _bg.height + _bg.height / 2.0f;
	}

	public FLabel label{
		get{
			return _label;
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.touchManager.AddSingleTouchTarget(this);
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.touchManager.RemoveSingleTouchTarget(this);
	}

	/// <summary>
	/// This handler alone returns a value; returning true claims the touch for this button.
	/// </summary>
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		// We don't care if the button's not being shown 
		if (!this.isVisible)
			return false;

		Vector2 localPos = _bg.GlobalToLocal(touch.position);
		// A press must start inside the unexpanded rect; the expansion buffer only applies to
		// later moves and the release.
		if(_bg.textureRect.Contains(localPos))
		{
			if(this._downElement != null)
			{
				_bg.element = this._downElement;
			}
			else
			{
				_bg.color = _downColor;
			}
			if(_soundName != null){
				NBSoundManager.PlaySound(_soundName);
			}

			if (SignalPress != null) {
				SignalPress(this);
			}
			return true;
		}
		return false;
	}
	
	public void HandleSingleTouchMoved(FTouch touch)
	{
		if (!this.isVisible)
			return;
			
		Vector2 localPos = _bg.GlobalToLocal(touch.position);
		if(_bg.textureRect.CloneWithExpansion(expansionAmount).Contains(localPos))
		{
			if(this._downElement != null)
			{
				_bg.element = this._downElement;
			}
			else
			{
				_bg.color = _downColor;
			}
		}
		else
		{
			if(this._downElement != null)
			{
				_bg.element = this._upElement;
			}
			else
			{
				_bg.color = _upColor;
			}
		}
	}
	
	public void HandleSingleTouchEnded(FTouch touch)
	{
		// A hidden button neither resets its look nor fires a release signal.
		if (!this.isVisible)
			return;
		
		if(this._downElement != null)
		{
			_bg.element = this._upElement;
		}
		else
		{
			_bg.color = _upColor;
		}
		
		Vector2 localPos = _bg.GlobalToLocal(touch.position);
		if(_bg.textureRect.CloneWithExpansion(expansionAmount).Contains(localPos))
		{
			if(SignalRelease != null)
			{
				SignalRelease(this);
			}
		}
		else
		{
			if(SignalReleaseOutside != null)
			{
				SignalReleaseOutside(this);
			}
		}
	}
	
	public void HandleSingleTouchCanceled(FTouch touch)
	{
		if (!this.isVisible)
			return;
		
		if(this._downElement != null)
		{
			_bg.element = this._upElement;
		}
		else
		{
			_bg.color = _upColor;
		}
		
		if(SignalReleaseOutside != null)
		{
			SignalReleaseOutside(this);
		}
	}

	// A helper method to simulate touching this button, then releasing it
	public void simulateTap(){
		if(SignalRelease != null)
		{
			SignalRelease(this);
		}
	}
}

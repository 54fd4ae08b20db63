/*
 * Builds a modal message box with an optional particle burst and sound, a sliced background, a
 * word-wrapped message, up to two buttons named by a comma-separated string, and an optional close
 * button. TRDialogQueue shows it, calling popping before its scale tween and popDone after it. A
 * button click records buttonIdx, raises SignalSelection once and asks the queue to remove the
 * current dialog. While on stage the dialog is a single-touch target that claims every touch.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class TRDialog : FContainer, FSingleTouchableInterface
{
	// Signals
	public event Action<TRDialog> SignalSelection;								// Action - select with button
	public event Action<TRDialog> SignalDisplay;								// Tween in done, completely on screen.

	/// <summary>
	/// Index of the button that dismissed the dialog: 0 and 1 for the first and second buttons, 2
	/// for the close button.
	/// </summary>
	public int buttonIdx;
	/// <summary>
	/// Set by the caller before the dialog is shown; popping adds it at the top edge of the
	/// background.
	/// </summary>
	public FSprite titleSprite;

	// Member
	private string _msg;
	private NBParticleSystem _particleSys;
	private NBParticleDefinition _pd;

	// UI
	protected FSliceSprite _bg;
	private FLabel _msgLbl;
	
	public float bgHeight;
	
	/// <summary>
	/// Set by the first button handler to run, so later clicks or back presses do nothing.
	/// </summary>
	private bool _dismissed;
	private List<TRButton> _buttons = new List<TRButton>();

	private string _fontName = "silkscreen";
	private float _fontScale = 1.0f;

	/// <summary>
	/// When false, TRDialogQueue shows and removes the dialog without the scale and fade tweens,
	/// and popping and popDone are not called.
	/// </summary>
	public bool shouldPop = true;


	public TRDialog(string msg, string buttons = "continue", bool hasClose = false, TRDlgEffect effect = TRDlgEffect.None)
	{
		// Particle effects to show easter eggs / generic effects
		if(effect == TRDlgEffect.Confetti) 
		{
			Color[] colors = {Color.blue, Color.cyan, Color.green, Color.magenta, Color.red, Color.white, Color.yellow};

			int cnt = 100;
			float speed = 130.0f;
			_particleSys = new NBParticleSystem(cnt);
			this.AddChild(_particleSys);

			_pd = new NBParticleDefinition("confetti");
			_pd.lifetime = 5.0f;
			_pd.startScale = _pd.endScale = 0.5f;
			_pd.sinScaleY = true;

			// The one shared definition is changed before each AddParticle, giving each particle
			// its own colour, velocity and start point.
			for(int i = 0; i < cnt; i++)
			{
				_pd.startColor = _pd.endColor = colors[UnityEngine.Random.Range(0, colors.Length)];
				_pd.speedX = UnityEngine.Random.Range(-speed, speed);
				_pd.speedY = UnityEngine.Random.Range(-(speed / 2), speed * 1.25f);
				// A constant downward pull equal to the speed limit, so the confetti falls after
				// its burst.
				_pd.accelY = -speed;
				// The start offset follows the velocity: with speed 130, speedX 65 gives x 50, so
				// x stays within 100 of the centre on the side the particle moves toward, and y
				// scales with speedY the same way.
				_pd.x = 100.0f * _pd.speedX / speed;
				_pd.y = 50.0f * _pd.speedY / speed;

				_particleSys.AddParticle(_pd);
			}

			NBSoundManager.PlaySound("confetti");
		}
		else if(effect == TRDlgEffect.Breakdown) 
		{
			int cnt = 30;
			float speed = 130.0f;
			_particleSys = new NBParticleSystem(cnt);
			this.AddChild(_particleSys);

			_pd = new NBParticleDefinition("smoke_particle");
			_pd.lifetime = 2.0f;
			_pd.startScale = 0.5f;
			_pd.endScale = 8.0f;
			_pd.startColor = Color.gray;
			// Smoke grows from 0.5 to 8 times scale while it fades from grey to fully transparent
			// black.
			_pd.endColor = Color.black.CloneWithNewAlpha(0.0f);

			for(int i = 0; i < cnt; i++)
			{
				_pd.speedX = UnityEngine.Random.Range(-speed, speed);
				_pd.speedY = UnityEngine.Random.Range(-speed, speed);
				_pd.x = 100.0f * _pd.speedX / speed;
				_pd.y = 50.0f * _pd.speedY / speed;

				_particleSys.AddParticle(_pd);
			}

			NBSoundManager.PlaySound("broken");
		}
		else if(effect == TRDlgEffect.Splinters) 
		{
			int cnt = 30;
			float speed = 200.0f;
			_particleSys = new NBParticleSystem(cnt);
			this.AddChild(_particleSys);

			_pd = new NBParticleDefinition("splinter");
			_pd.lifetime = 5.0f;
			_pd.startScale = 1.0f;
			_pd.endScale = 2.0f;
			_pd.sinScaleY = true;

			for(int i = 0; i < cnt; i++)
			{
				_pd.speedX = UnityEngine.Random.Range(-speed, speed);
				_pd.speedY = UnityEngine.Random.Range(-speed, speed);
				_pd.accelY = -speed / 2;
				_pd.x = 100.0f * _pd.speedX / speed;
				_pd.y = 50.0f * _pd.speedY / speed;
				_pd.rotation = UnityEngine.Random.Range(0.0f, 360.0f);
				_pd.rotSpeed = 10.0f;
				
				_particleSys.AddParticle(_pd);
			}
			
			NBSoundManager.PlaySound("cratebreak");
		}
		else if(effect == TRDlgEffect.MakeItRain) 
		{
			int cnt = 30;
			float speed = 150.0f;
			_particleSys = new NBParticleSystem(cnt);
			this.AddChild(_particleSys);

			_pd = new NBParticleDefinition("coin");
			
			FAtlasElement coin = Futile.atlasManager.GetElementWithName("coin");
			FAtlasElement buxCoin = Futile.atlasManager.GetElementWithName("bux_single");
			
			_pd.lifetime = 5.0f;
			_pd.startScale = 1.0f;
			_pd.endScale = 2.0f;
			_pd.sinScaleY = true;
			
			for(int i = 0; i < cnt; i++)
			{
				// Every fifth particle (i = 0, 5, 10, ...) uses the bux sprite, which is 6 of the
				// 30.
				_pd.element = (i % 5 == 0)?buxCoin:coin;
				_pd.speedX = UnityEngine.Random.Range(-speed, speed);
				_pd.speedY = UnityEngine.Random.Range(-speed, speed);
				_pd.accelY = -speed / 2;
				_pd.x = 100.0f * _pd.speedX / speed;
				_pd.y = 50.0f * _pd.speedY / speed;
				_pd.rotation = UnityEngine.Random.Range(0.0f, 360.0f);
				_pd.rotSpeed = 10.0f;
				
				_particleSys.AddParticle(_pd);
			}
		}
		
		_bg = new FSliceSprite("NB_dialog_sliced", 200, 117, 0, 6, 0, 5);
		bgHeight = _bg.height;
		this.AddChild(_bg);
		
		_msg = msg;
		// Starts empty; wrapLbl fills in the wrapped text, and it needs _bg to exist already for
		// its width limit.
		_msgLbl = new FLabel(_fontName, string.Empty);
		_msgLbl.scale = _fontScale;
		this.AddChild(_msgLbl);
		wrapLbl();
		
		// Parse out the selections, if there were any
		if(buttons != null)
		{
			// e.g. "Yes,No" gives two buttons; a string without a comma gives one, and three or
			// more entries give only the first button.
			string[] lblArr = buttons.Split(new char[]{','});
			
			TRButton dialogButton = new TRButton("NB_dialog_button");
			dialogButton.SignalRelease += button1Clicked;
			// Buttons sit 20 units above the bottom edge of the background, and the message moves
			// up by one button height to clear them.
			dialogButton.y = -(_bg.textureRect.height / 2) + 20;
			_msgLbl.y += dialogButton.sprite.height;
			this.AddChild(dialogButton);
			
			FLabel lbl = new FLabel(_fontName, lblArr[0]);
			lbl.scale = _fontScale;
			dialogButton.AddChild(lbl);
			
			_buttons.Add(dialogButton);
			
			// Two buttons
			if(lblArr.Length == 2)
			{
				// With two buttons, each is moved half its width plus 4 off centre, which leaves
				// an 8-unit gap between them.
				dialogButton.x = -(dialogButton.width / 2) - 4;
				
				TRButton dialogButton2 = new TRButton("NB_dialog_button");
				dialogButton2.SignalRelease += button2Clicked;
				dialogButton2.y = -(_bg.textureRect.height / 2) + 20;
				this.AddChild(dialogButton2);
				
				FLabel lbl2 = new FLabel(_fontName, lblArr[1]);
				lbl2.scale = _fontScale;
				dialogButton2.AddChild(lbl2);
				
				_buttons.Add(dialogButton2);
				dialogButton2.x = (dialogButton2.width / 2) + 4;
			}
		}
		
		// Get rid of the dialog box and don't tell the user what they picked
		if(hasClose)
		{
			TRButton closeButton = new TRButton("menu_close");
			// Places the close button at the top-right corner, pushed 8 right and 6 up past the
			// edge.
			closeButton.x = (_bg.width / 2) - (closeButton.sprite.width / 2) + 8;
			closeButton.y = (_bg.height / 2) - (closeButton.sprite.height / 2) + 6;
			closeButton.SignalRelease += closeButtonClicked;
			this.AddChild(closeButton);
		}
	}

	/// <summary>
	/// Returns null outside 0..count-1; the close button is not in _buttons, so it is never
	/// returned.
	/// </summary>
	public TRButton ButtonWithIndex(int idx){
		if(idx < 0 || idx >= _buttons.Count)
			return null;
		
		return _buttons[idx];
	}

	/// <summary>
	/// Wraps greedily: words are added one at a time to a measuring label, and when the text grows
	/// wider than the background texture minus 40, the space before the new word becomes a newline.
	/// For a 200-wide texture the limit is 160 scaled units.
	/// </summary>
	void wrapLbl()
	{
		string[] words = _msg.Split(new char[]{' '});
		
		// One word, scrap the rest of this crap
		if(words.Length <= 1)
		{
			_msgLbl.text = _msg;
			return;
		}
			
		FLabel lbl = new FLabel(_fontName, string.Empty);
		for(int i = 0;i < words.Length;i++)
		{
			string word = words[i];
			
			if(i == 0)
			{
				lbl.text = word;
			}
			else
			{
				string oldStr = lbl.text;
				
				lbl.text = lbl.text + " " + word;
				lbl.CreateTextQuads();
				
				// The width is scaled by the message label's scale, because the measuring label
				// keeps its default scale.
				if((lbl.textRect.width * _msgLbl.scale) > (_bg.textureRect.width - 40))
				{
					lbl.text = oldStr + "\n" + word;
				}
			}
		}
		_msgLbl.text = lbl.text;
	}

	/// <summary>
	/// Called by TRDialogQueue just before the pop-in tween; it does nothing without a titleSprite.
	/// </summary>
	public void popping(){
		if (titleSprite != null) {
			titleSprite.y = _bg.textureRect.height / 2;
			this.AddChild(titleSprite);
		}
	}

	/// <summary>
	/// Called when the pop-in scale tween completes, once the dialog is fully on screen.
	/// </summary>
	public void popDone(){
		if (this.SignalDisplay != null) {
			this.SignalDisplay(this);
		}
	}

	void Start () {
	
	}
	
	void Update () {
	
	}
	
	/// <summary>
	/// Called by the first button and by HandleBackBtn with null; each handler assumes this dialog
	/// is the queue's current one when it asks for removal.
	/// </summary>
	public virtual void button1Clicked(TRButton button)
	{
		if(!_dismissed)
		{
			_dismissed = true;

			buttonIdx = 0;
			
			// tell anyone who cares what you picked
			if(SignalSelection != null) { 
				SignalSelection(this);
			}
			TRDialogQueue.removeCurrentDialog();
		}
	}
	
	public virtual void button2Clicked(TRButton button)
	{
		if(!_dismissed)
		{
			_dismissed = true;

			buttonIdx = 1;

			// tell anyone who cares what you picked
			if(SignalSelection != null) { 
				SignalSelection(this);
			}
			TRDialogQueue.removeCurrentDialog();
		}
	}

	/// <summary>
	/// Reports index 2 through the same SignalSelection, so listeners must check buttonIdx to tell
	/// a close apart from a choice.
	/// </summary>
	public virtual void closeButtonClicked(TRButton btn)
	{
		if(!_dismissed)
		{
			_dismissed = true;

			buttonIdx = 2;

			// tell anyone who cares what you picked
			if(SignalSelection != null) { 
				SignalSelection(this);
			}
			TRDialogQueue.removeCurrentDialog();
		}
	}

	#region FSingleTouchable Interface

	/// <summary>
	/// Registering here and unregistering on removal keeps only dialogs that are on stage among the
	/// touch manager's targets.
	/// </summary>
	public override void HandleAddedToStage()
	{
		Futile.touchManager.AddSingleTouchTarget(this);
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage()
	{
		Futile.touchManager.RemoveSingleTouchTarget(this);
		base.HandleRemovedFromStage();
	}

	/// <summary>
	/// Back acts as the first button when any button exists; a dialog with only a close button
	/// ignores it.
	/// </summary>
	public void HandleBackBtn()
	{
		if(_buttons.Count > 0)
			button1Clicked(null);
	}
	
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		// Eat this, no one else gets it!
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{
	}

	public virtual void HandleSingleTouchEnded(FTouch touch)
	{
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{

	}

	#endregion
}

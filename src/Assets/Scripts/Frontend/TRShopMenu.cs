/*
 * Builds a horizontally scrolling shop screen: one sprite and caption per product entry in a
 * shared container, plus a row of page dots. The touch handlers drag the container and store the
 * last movement as velocity. The per-frame update, subscribed only while the menu is on stage,
 * highlights the dot nearest the centre, coasts with decaying velocity after release and eases
 * onto the nearest item once slow. A touch that ends after under 5 units of travel on an item is a
 * tap: entry 0 opens a free-offer dialog, any other begins a purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TRShopMenu : TRMenu, FSingleTouchableInterface	
{
	private FContainer pcont;
	private System.Collections.Generic.List<FSprite> psprites;
	private System.Collections.Generic.List<FSprite> dots;
	
	private static TRDialog _blockingDlg = null;
	
	private float _dragLength;
	private Vector2 _dragStart;
	private Vector2 _dragVel;
	private bool _isDragging;
	
	/// <summary>
	/// Entry 0 is the free offer; pdescs, prices and the shop sprite names are matched to these
	/// entries by index.
	/// </summary>
	public static string[] prods = new string[] { 
		"bux0", "bux1", "bux2","bux3",
		"crate1", "crate2", "crate3",
		"specialcrate1","specialcrate2","specialcrate3" };
	
	private readonly string _prodPrefix = "";
	
	string[] pdescs = new string[] { "2 free bux", "100 bux","600 bux","2,000 bux",
		"10 crates","25 crates","75 crates","10 special\ncrates","25 special\ncrates","50 special\ncrates" };
	string[] prices = new string[] { "FREE", "","", "","","", "","","","" };
	int spacing = 85;
	float dotSpacing = 6.0f;
	
	static public void queryProducts () {
		_blockingDlg = new TRDialog("Contacting server...",null,false);
		TRDialogQueue.addDialog(_blockingDlg);
		
		// Skips entry 0, so ten entries give nine product names, and the matching ids get a
		// "play." prefix.
		string[] availProds = new string[prods.Length-1];
		
		for (int i=0;i<prods.Length-1;i++) {
			availProds[i] = prods[i+1];
		}
		
		string[] availProdIds = new string[prods.Length-1];
		
		for (int i=0;i<prods.Length-1;i++) {
			availProdIds[i] = "play." + prods[i+1];
		}
	}
	
	string _purchaseProd;
	
	public TRShopMenu (Dictionary<string ,object> args) : base(args)
	{
		FSprite bg = new FSprite("white_pixel");
		bg.width = Futile.screen.width * 2;
		bg.height = Futile.screen.height * 2;
		bg.color = Color.black;
		AddChild(bg);
		
		// background bar
		FSliceSprite barSprite = new FSliceSprite("title_bar",Futile.screen.width,14,0,1,0,1);
		barSprite.anchorY = 1;
		barSprite.y = Futile.screen.halfHeight;
		AddChild(barSprite);
		
		FLabel label = new FLabel("silkscreen","SHOP");
		label.y = Futile.screen.halfHeight - 7;
		label.color = new Color(0.27058825f,0.21960784f,0.13333334f);
		AddChild(label);
		
		pcont = new FContainer();
		AddChild(pcont);
		
		psprites = new System.Collections.Generic.List<FSprite>();
		
		for (int i=0;i<prods.Length;i++) {
			FSprite sprite = new FSprite("shop_" + prods[i]);
			sprite.SetPosition(i * spacing,0);
			pcont.AddChild(sprite);
			psprites.Add(sprite);
			
			FLabel descLabel = new FLabel("silkscreen",pdescs[i]);
			descLabel.SetPosition(sprite.x,sprite.y + 38);
			pcont.AddChild(descLabel);
		}
		
		dots = new System.Collections.Generic.List<FSprite>();
		
		for (int i=0;i<prods.Length;i++) {
			FSprite dot = new FSprite("white_pixel");
			dot.scale = 2;
			// Centres the row: with ten entries and spacing 6 the dots run from x = -30 to x = 24.
			dot.SetPosition(-prods.Length/2f * dotSpacing + i * dotSpacing,-Futile.screen.halfHeight + 26);
			AddChild(dot);
			dots.Add(dot);
		}
		
		// Opens on item 1, the first paid product: item 1 sits at x = 85, so the container moves
		// to -85.
		pcont.x = -psprites[1].x;
		pcont.y = 10;
	}
	
	public override void HandleAddedToStage ()
	{
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage ();
	}
	
	public override void HandleRemovedFromStage ()
	{
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage ();
	}
	
	private void HandleUpdate() {
		// Finds the item nearest the centre, e.g. pcont.x = -130 gives 130/85 + 0.5 = 2.03, so
		// item 2.
		int idx = Mathf.FloorToInt( - pcont.x / spacing + 0.5f);

		if (idx < 0)
			idx = 0;
		if (idx > prods.Length-1) {
			idx = prods.Length-1;
		}
		
		for (int i=0;i<dots.Count;i++) {
			dots[i].alpha = (i==idx) ? 1.0f : 0.25f;	
		}
		
		if (_isDragging)
			return;
		
		// Velocity is in pixels per 60 Hz frame, scaled by the real frame time.
		pcont.x += _dragVel.x * 60 * Time.deltaTime;
		// At 60 fps the divisor is 8, so velocity loses an eighth of itself each frame.
		_dragVel.x += -_dragVel.x / (60 * Time.deltaTime * 8);
		
		// Below 3 the coast stops mattering and the container closes a twentieth of the gap to the
		// nearest item each frame.
		if (Mathf.Abs(_dragVel.x) < 3) {
			pcont.x += (-psprites[idx].x - pcont.x) / (60 * Time.deltaTime * 20);
		}
	}
	
	public bool HandleSingleTouchBegan (FTouch touch) {
		_dragLength = 0;
		_dragVel.x = _dragVel.y = 0;
		_dragStart = touch.position;
		
		for (int i=0;i<psprites.Count;i++) {
			// Only the first item whose texture rectangle holds the touch, in its local
			// coordinates, is greyed.
			if (psprites[i].textureRect.Contains(psprites[i].GetLocalTouchPosition(touch))) {
				psprites[i].color = Color.gray;
				break;
			}
		}
		
		return true;
	}
	
	public void HandleSingleTouchMoved (FTouch touch) {
		_isDragging = true;
		float diffx, diffy;
		diffx = touch.position.x - _dragStart.x;
		diffy = touch.position.y - _dragStart.y;
		// Velocity is just the last move's offset, so a release coasts at the final step's speed.
		_dragVel.x = diffx;
		_dragVel.y = diffy;
		float currLength = _dragLength;
		// Total travel uses the sum of absolute x and y offsets; release compares it against 5.
		_dragLength += Math.Abs(diffx)+Math.Abs(diffy);
		pcont.x += diffx;
		_dragStart = touch.position;
	}
	
	public void HandleSingleTouchEnded (FTouch touch) {
		_isDragging = false;
		
		for (int i=0;i<psprites.Count;i++) {
			psprites[i].color = Color.white;
		}
		
		if (_dragLength < 5) {
			for (int i=0;i<psprites.Count;i++) {
				if (psprites[i].textureRect.Contains(psprites[i].GetLocalTouchPosition(touch))) {
					NBSoundManager.PlaySound("menuClick");
					if (i == 0) {
						if (TRGame.videoAd != null) {
							TRDialog dlg = new TRDialog("\nWatch a short video and earn " +
								TRGame.instance._videoBuxReward + " free Bux?","No Thanks,Free Bux",false);
							dlg.SignalSelection += TRGame.instance.HandleVungleDlg;
							TRDialogQueue.addDialog(dlg);
						} else {
							TRDialogQueue.addDialog(new TRDialog("Sorry no free offers at this time, check back later!","Continue",false));
						}
					} else {
						// The chosen entry's name, joined to the prefix, is handed to the game's
						// purchase call.
						TRGame.blockPlaySync = true;
						_blockingDlg = new TRDialog("Contacting server...",null,false);
						_purchaseProd = prods[i];
						TRGame.instance.BeginPurchase(_prodPrefix + _purchaseProd);
					}
					
					return;
				}
			}
		}
	}
}

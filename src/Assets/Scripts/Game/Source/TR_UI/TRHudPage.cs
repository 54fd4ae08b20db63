using System;
using System.Collections.Generic;
using UnityEngine;

// The bar always on screen: menu and map buttons, coins, bux and crates, and the
// close button that menus and the map show.
public class TRHudPage : FContainer
{
    public event Action<TRButton> SignalClose;

    public TRButton _menuButton;
    public TRButton _mapButton;
    public TRButton _closeButton;
    public float bottomHeight = 13;

    FLabel _coinsLbl, _buxLbl, _cratesLbl;

    public TRHudPage()
    {
        // y is the centre of the bar at the bottom of the screen.
        float hw = Futile.screen.halfWidth, y = -Futile.screen.halfHeight + bottomHeight / 2;

        FSliceSprite bar = new FSliceSprite("menu_bar", Futile.screen.width, bottomHeight, 0, 2, 0, 2);
        bar.y = y;
        AddChild(bar);

        _menuButton = new TRButton("hud_menu_button");
        _menuButton.SetPosition(-hw + _menuButton.width / 2 + 2, y);
        _menuButton.SignalRelease += HandleMenuButton;
        AddChild(_menuButton);

        _mapButton = new TRButton("hud_map_button");
        // The map button sits just right of the menu button, 4 points apart.
        _mapButton.SetPosition(_menuButton.x + _menuButton.width / 2 + _mapButton.width / 2 + 4, y);
        _mapButton.SignalRelease += HandleMapButton;
        AddChild(_mapButton);

        _coinsLbl = Counter("coin", -hw + 80, y);
        _buxLbl = Counter("bux_single", -hw + 150, y);
        _cratesLbl = Counter("crate_count", -hw + 210, y);

        _closeButton = new TRButton("menu_close");
        // The close button goes in the top right corner, 2 points from the right edge and 1 from
        // the top.
        _closeButton.SetPosition(hw - _closeButton.width / 2 - 2, Futile.screen.halfHeight - _closeButton.height / 2 - 1);
        _closeButton.SignalRelease += HandleCloseButton;
        _closeButton.isVisible = false;
        AddChild(_closeButton);

        refresh();
    }

    FLabel Counter(string icon, float x, float y)
    {
        FSprite img = new FSprite(icon);
        // The icon is 4 points shorter than the bar (9 for a bar of 13), and scaleX copies scaleY
        // to keep its shape.
        img.height = bottomHeight - 4;
        img.scaleX = img.scaleY;
        img.SetPosition(x, y);
        AddChild(img);
        FLabel lbl = new FLabel("silkscreen", string.Empty);
        // The label is anchored on its left, so longer numbers grow to the right, away from the
        // icon.
        lbl.anchorX = 0;
        lbl.SetPosition(x + img.width / 2 + 3, y);
        AddChild(lbl);
        return lbl;
    }

    public void refresh()
    {
        // "n0" uses the current culture's group separator; 12345 shows as "12,345" in en-US.
        _coinsLbl.text = TRPlayer.coins.ToString("n0");
        _buxLbl.text = TRPlayer.bux.ToString("n0");
        _cratesLbl.text = TRCrates.totalCrateCount().ToString("n0");
    }

    public void showClose()
    {
        _closeButton.isVisible = true;
    }

    public void hideClose(TRButton btn = null)
    {
        _closeButton.isVisible = false;
        // hideClose removes itself, so it runs once per map showing; HandleMapButton adds it
        // again.
        SignalClose -= hideClose;
    }

    public bool isShowingClose()
    {
        return _closeButton.isVisible;
    }

    // Closes what is open (whoever listens), and leads the tutorial from the close button to the menu button.
    // A tap on it closes only at the steps that ask for it: another step's highlight may hold the button too.
    public void HandleCloseButton(TRButton btn)
    {
        TRTutorialStep step = TRTutorial.CurrentStep();
        // A null btn comes from code, not a tap, and always passes this tutorial gate.
        if (btn != null && TRTutorial.tutorialShowing && step != TRTutorialStep.Step20 && step != TRTutorialStep.Step30) return;
        if (SignalClose != null)
        {
            // Listeners close what is open before the tutorial moves on.
            SignalClose(btn);
        }
        if (step == TRTutorialStep.Step20 || step == TRTutorialStep.Step30)
        {
            // the menu button comes next, so the main menu under the yard closes too
            TRGame.instance.menuContainer.dismissAllMenus();
            TRTutorial.Complete(step);
            // step + 1 is 21 or 31, the menu-button steps.
            TRTutorial.Show(new TRTutorialItem(step + 1, _menuButton.sprite.GlobalRect()));
        }
    }

    // A saved game stopped before the menu steps takes them up again at the menu button.
    void HandleUpdate()
    {
        refresh();
        // Counts refresh every frame. Nothing is taken up while a step, a dialog or the close
        // button is showing.
        if (TRTutorial._currentTutorial != null || TRDialogQueue.currentDialog() != null || _closeButton.isVisible) return;
        // step 21 after the map is built (19), step 31 after the yard (29)
        TRTutorialStep step = TRTutorial.ItemComplete(TRTutorialStep.Step29) ? TRTutorialStep.Step31 : TRTutorialStep.Step21;
        // step - 2 is 19 or 29, the step that must be done first.
        if (TRTutorial.ItemComplete(step - 2) && !TRTutorial.ItemComplete(step))
        {
            TRTutorial.Show(new TRTutorialItem(step, _menuButton.sprite.GlobalRect()));
        }
    }

    void HandleMenuButton(TRButton btn)
    {
        List<TRMenu> menus = TRGame.instance.menuContainer._menus;
        // A tap while a main menu is already on top and showing adds no second one.
        if (menus.Count > 0 && menus.GetLastObject() is TRMainMenu && TRGame.instance.menuContainer.GetChildCount() > 0) return;
        TRGame.instance.menuContainer.addMenu(new TRMainMenu(new Dictionary<string, object>()));
    }

    void HandleMapButton(TRButton btn)
    {
        // Returning here keeps a second set of close handlers from being added.
        if (TRGame.instance.isMapShowing()) return;
        TRGame.instance.menuContainer.dismissAllMenus();
        TRGame.instance.showMap();
        SignalClose += TRGame.instance.hideMap;
        SignalClose += hideClose;
    }

    public override void HandleAddedToStage()
    {
        // HandleUpdate runs only while the HUD is on stage.
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage();
    }
}

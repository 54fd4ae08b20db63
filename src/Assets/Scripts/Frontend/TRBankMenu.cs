/*
 * Shows one Exchange button per offer, built from two parallel tables of bux cost and coins given,
 * and holds the static AddBackground that other menus reuse for their page and title bar. A press
 * queues either a dialog naming the shortfall, with a way to get bux, or a no/yes confirmation.
 * The offer index travels in the button's data and then in the dialog's data. The balance is
 * checked again when the confirmation is answered.
 */
using System.Collections.Generic;
using UnityEngine;

// Exchange bux for coins.
public class TRBankMenu : TRMenu
{
    /// <summary>
    /// Read by the same index as _coins: 10 bux gives 1,000 coins (100 each), and 100 bux gives
    /// 13,000 (130 each).
    /// </summary>
    static int[] _bux = { 10, 50, 100 };
    static int[] _coins = { 1000, 6000, 13000 };

    public TRBankMenu(Dictionary<string, object> args) : base(args)
    {
        AddBackground(this, "bank");
        for (int i = 0; i < _bux.Length; i++)
        {
            TRButton btn = new TRButton("NB_dialog_button");
            btn.AddLabel("silkscreen", "Exchange", Color.white);
            // Rows sit 30 units apart, starting 40 below the top; each offer's text sits to the
            // left at the same y.
            btn.SetPosition(Futile.screen.halfWidth / 2, Futile.screen.halfHeight - 40 - i * 30);
            btn.data = i;
            btn.SignalRelease += HandleOffer;
            AddChild(btn);
            FLabel lbl = new FLabel("silkscreen", _bux[i] + " bux for " + _coins[i].ToString("n0") + " coins");
            lbl.SetPosition(-Futile.screen.halfWidth / 3, btn.y);
            AddChild(lbl);
        }
    }

    // the black page and title bar of a menu
    public static void AddBackground(FContainer menu, string title)
    {
        FSprite bg = new FSprite("white_pixel");
        // Twice the screen in each direction, so the black page covers the whole screen with room
        // to spare.
        bg.width = Futile.screen.width * 2;
        bg.height = Futile.screen.height * 2;
        bg.color = Color.black;
        menu.AddChild(bg);
        FSliceSprite bar = new FSliceSprite("title_bar", Futile.screen.width, 14, 0, 1, 0, 1);
        // anchorY 1 hangs the 14-unit bar down from the top edge; the title, 7 below the top, is
        // centred in it.
        bar.anchorY = 1;
        bar.y = Futile.screen.halfHeight;
        menu.AddChild(bar);
        FLabel lbl = new FLabel("silkscreen", title);
        lbl.y = Futile.screen.halfHeight - 7;
        lbl.color = new Color(69 / 255f, 56 / 255f, 34 / 255f);
        menu.AddChild(lbl);
    }

    void HandleOffer(TRButton btn)
    {
        int i = (int)btn.data;
        if (_bux[i] > TRPlayer.bux)
        {
            // Example: 4 bux against a 10-bux offer asks for "6 more bux".
            TRDialog dlg = new TRDialog("You need " + (_bux[i] - TRPlayer.bux).ToString("n0") + " more bux for this exchange.", "Get Bux,OK");
            dlg.SignalSelection += TRGame.getBux;
            TRDialogQueue.addDialog(dlg);
            return;
        }
        TRDialog ask = new TRDialog("Exchange " + _bux[i] + " bux for " + _coins[i].ToString("n0") + " coins?", "no,yes");
        ask.data = i;
        ask.SignalSelection += HandleExchangeDlg;
        TRDialogQueue.addDialog(ask);
    }

    void HandleExchangeDlg(TRDialog dlg)
    {
        int i = (int)dlg.data;
        // Button 1 is "yes". The bux are checked again because the dialog is queued, and the
        // balance can change before it is answered.
        if (dlg.buttonIdx == 1 && TRPlayer.bux >= _bux[i])
        {
            TRPlayer.bux -= _bux[i];
            TRPlayer.coins += _coins[i];
            NBSoundManager.PlaySound("coins");
        }
    }
}

/*
 * Shows three tabs in a row just above the HUD bar, with one list at a time in a container beneath
 * them. Releasing a tab builds a fresh list of that tab's kind and swaps it in. It then rewrites
 * the three tab labels with totals taken from crates, parts and the yard. At tutorial step 24 it
 * moves the player on to the parts tab.
 */
using System.Collections.Generic;
using UnityEngine;

// Crates, parts and yard as tabs with counts; it opens on the crates.
public class TRCraftMenu : TRMenu
{
    public TRButton _cratesBtn, _partsBtn, _yardBtn;

    const float tabHeight = 22;
    FContainer _content = new FContainer();
    TRMenu _list;

    public TRCraftMenu(Dictionary<string, object> args) : base(args)
    {
        AddChild(_content);
        // The tabs sit just above the HUD bar. With a half height of 160 and a bar of 13, y = -160
        // + 13 + 11 = -136.
        float y = -Futile.screen.halfHeight + TRGame.instance.gameHud.bottomHeight + tabHeight / 2;
        _cratesBtn = Tab("station_focus_jobs_button", -1, y);
        _partsBtn = Tab("station_focus_station_button", 0, y);
        _yardBtn = Tab("station_focus_traininfo_button", 1, y);
        // This must come after all three tabs exist, because updateCounts writes to every label.
        ShowList(_cratesBtn);
    }

    TRButton Tab(string element, int col, float y)
    {
        TRButton tab = new TRButton(element);
        // Columns -1, 0 and 1 centre the row on x = 0. A tab 60 wide sits at -64, 0 and 64.
        tab.SetPosition(col * (tab.width + 4), y);
        tab.AddLabel("silkscreen", string.Empty, Color.white);
        tab.SignalRelease += ShowList;
        AddChild(tab);
        return tab;
    }

    void ShowList(TRButton tab)
    {
        // Only one list is ever shown. Each tap builds a new list object, even when the same tab
        // is tapped again.
        if (_list != null) _content.RemoveChild(_list);
        Dictionary<string, object> args = new Dictionary<string, object>();
        args["craftMenu"] = this;
        args["bottomHeight"] = tabHeight;
        // Any tab other than crates or parts falls through to the yard list.
        if (tab == _cratesBtn) _list = new TRCrateList(args);
        else if (tab == _partsBtn) _list = new TRPartsList(args);
        else _list = new TRYardList(args);
        _content.AddChild(_list);
        updateCounts();
    }

    public void updateCounts()
    {
        int parts = 0, yard = 0;
        foreach (TRPartsInfo p in TRParts.parts) parts += p.count;
        foreach (TRYardInfo item in TRYard.items) yard += item.count;
        _cratesBtn.label.text = "Crates " + TRCrates.totalCrateCount();
        _partsBtn.label.text = "Parts " + parts;
        _yardBtn.label.text = "Yard " + yard;
    }

    // after the tutorial's first crate, on to the parts
    public void HandleTutorialDlg(TRDialog dlg)
    {
        // This does nothing at any other step. Step 25 is given the parts tab's rect, so that tab
        // is the one left uncovered and tappable.
        if (TRTutorial.CurrentStep() == TRTutorialStep.Step24)
        {
            TRTutorial.Complete(TRTutorialStep.Step24);
            TRTutorial.Show(new TRTutorialItem(TRTutorialStep.Step25, _partsBtn.sprite.GlobalRect()));
        }
    }
}

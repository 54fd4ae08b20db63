/*
 * Shows a city's name, region, stockyard fill and the cars left there with their destinations,
 * above a button that buys more stockyard room. args must hold "city"; "stationPage" is optional
 * and, when given, is refreshed after a purchase. The upgrade goes through a confirmation dialog.
 * It then spends buxCost bux and raises the city's maxLayovers by slotsUpgrade, or, short of bux,
 * queues a dialog naming the shortfall.
 */
using System.Collections.Generic;
using UnityEngine;

// A station's stockyard: the cars left there and the upgrade that makes room for more.
public class TRCityInfoMenu : TRMenu
{
    /// <summary>
    /// Static and public, so a change alters the upgrade price and step for every city, along with
    /// the labels that quote them.
    /// </summary>
    public static int buxCost = 10;
    public static int slotsUpgrade = 5;

    TRCity _city;
    TRStationPage _page;
    FLabel _yardLbl;

    public TRCityInfoMenu(Dictionary<string, object> args) : base(args)
    {
        _city = (TRCity)args["city"];
        if (args.ContainsKey("stationPage")) _page = (TRStationPage)args["stationPage"];
        TRBankMenu.AddBackground(this, _city.name);

        FLabel region = new FLabel("silkscreen", _city.region);
        region.y = Futile.screen.halfHeight - 26;
        AddChild(region);

        _yardLbl = new FLabel("silkscreen", string.Empty);
        _yardLbl.y = region.y - 14;
        AddChild(_yardLbl);
        UpdateYard();

        // One row every 10 units for each layover job, starting 14 below the stockyard line.
        float y = _yardLbl.y - 14;
        foreach (TRJobInfo job in _city.layovers)
        {
            FLabel car = new FLabel("silkscreen", job.numCars + "x " + job.name + " to " + TRCities.cityWithID(job.endCityID).name);
            car.y = y;
            AddChild(car);
            y -= 10;
        }

        TRButton upgrade = new TRButton("NB_dialog_button");
        upgrade.AddLabel("silkscreen", "Upgrade", Color.white);
        upgrade.y = -Futile.screen.halfHeight + 40;
        upgrade.SignalRelease += HandleUpgrade;
        AddChild(upgrade);
        FLabel cost = new FLabel("silkscreen", "+" + slotsUpgrade + " cars for " + buxCost + " bux");
        cost.y = upgrade.y + 16;
        AddChild(cost);
    }

    void UpdateYard()
    {
        // Example: 3 cars left and maxLayovers 5 read "Stockyard: 3/5 cars".
        _yardLbl.text = "Stockyard: " + _city.layoverCount() + "/" + _city.maxLayovers + " cars";
    }

    void HandleUpgrade(TRButton btn)
    {
        TRDialog dlg = new TRDialog("Upgrade the number of cars you can leave in this station's stockyard by " + slotsUpgrade + " for " + buxCost + " bux?", "Cancel,Upgrade");
        dlg.SignalSelection += HandleUpgradeDlg;
        TRDialogQueue.addDialog(dlg);
    }

    void HandleUpgradeDlg(TRDialog dlg)
    {
        // Button 1 is "Upgrade"; any other answer does nothing.
        if (dlg.buttonIdx != 1) return;
        if (TRPlayer.bux >= buxCost)
        {
            TRPlayer.bux -= buxCost;
            _city.maxLayovers += slotsUpgrade;
            NBSoundManager.PlaySound("buildTrack");
            UpdateYard();
            // Refreshes the status label of the station page passed in, if there was one, after
            // the capacity changes.
            if (_page != null) _page.UpdateStatusLabel();
        }
        else
        {
            // Example: 3 bux against a cost of 10 asks for "7 more bux".
            TRDialog more = new TRDialog("You need " + (buxCost - TRPlayer.bux).ToString("n0") + " more bux to upgrade this stockyard.", "Get Bux,OK");
            more.SignalSelection += TRGame.getBux;
            TRDialogQueue.addDialog(more);
        }
    }
}

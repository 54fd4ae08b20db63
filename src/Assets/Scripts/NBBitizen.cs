/*
 * Draws a figure once from its seed: a body tinted by a Random seeded with it, with a costume
 * sprite on top when the named costume is found. Both stand on the container's origin. While on
 * stage, the figure steps half a unit per update toward destX.
 */
using System;
using UnityEngine;

// A little person, in a costume from Text/costumes or plain clothes of a colour from its seed;
// walks to destX when one is given.
public class NBBitizen : FContainer
{
    int _seed;
    string _costume;
    bool _drawn;

    public float destX = float.NaN;

    public NBBitizen(int seed, int type, string costume = null)
    {
        _seed = seed;
        _costume = costume;
        drawBitizen();
    }

    public void drawBitizen()
    {
        // Guard so that a second call does not stack another body and costume.
        if (_drawn) return;
        _drawn = true;
        // The same seed gives the same colour on every run.
        System.Random r = new System.Random(_seed);
        FSprite body = new FSprite("bitizen");
        body.anchorY = 0;
        body.color = new Color((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble());
        AddChild(body);
        NBCostume costume = (_costume == null) ? null : NBCostumeTable.instance().costumeByName(_costume);
        if (costume != null)
        {
            FSprite suit = new FSprite(costume.file);
            suit.anchorY = 0;
            AddChild(suit);
        }
    }

    void HandleUpdate()
    {
        if (!float.IsNaN(destX) && Math.Abs(destX - x) > 0.5f)
        {
            // Example: x 10 moving toward 12 goes 10.5, 11, 11.5 and then stops, because the 0.5
            // left is not more than 0.5. NaN means stay put.
            x += Math.Sign(destX - x) * 0.5f;
        }
    }

    public override void HandleAddedToStage()
    {
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage();
    }
}

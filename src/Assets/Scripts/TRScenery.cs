using System;
using UnityEngine;
using System.Globalization;

// Represents a Scenery entry from the sceneries table
public class TRScenery
{
    public int sceneryID;
    public float bgScroll; // Scroll speed for the sky
    public float midgroundScroll; // Scroll speed for the middleground
    public float flybyScroll; // Scroll speed for the sky flybys
    public int flybyCount; // Number of flybys on the screen at a time
    public float flybyFreq; // frequency of flybys



    /// <summary>
    /// One comma-separated row: id, sky scroll, midground scroll, flyby scroll, flyby count, flyby
    /// frequency. Floats use the invariant culture so '.' decimals parse under any locale.
    /// </summary>
    public TRScenery(string sceneryString)
    {
        string[] items = sceneryString.Split(new char[]{','});
        this.sceneryID = Int32.Parse(items[0]);
        this.bgScroll = float.Parse(items[1], CultureInfo.InvariantCulture);
        this.midgroundScroll = float.Parse(items[2], CultureInfo.InvariantCulture);
        this.flybyScroll = float.Parse(items[3], CultureInfo.InvariantCulture);
        this.flybyCount = Int32.Parse(items[4]);
        this.flybyFreq = float.Parse(items[5], CultureInfo.InvariantCulture);
    }

    void Start()
    {
    }

    void Update()
    {
    }

}

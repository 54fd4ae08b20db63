/*
 * Loads the sceneries text resource and builds one TRScenery per line after the first. A lazily
 * created shared instance then serves lookups by ID.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class TRSceneries
{
    public static TRSceneries _instance;
    public List<TRScenery> sceneries = new List<TRScenery>();
    private TextAsset sceneryFile;

    public TRSceneries() 
    {
        this.sceneryFile = (TextAsset)Resources.Load("Text/sceneries");

        string[] lineArray = sceneryFile.text.Split('\n');
        // Index 0 is skipped. Every later line becomes a TRScenery, including an empty one left by
        // a trailing newline.
        for (int a = 1; a < lineArray.Length; a++)
        {
            this.sceneries.Add(new TRScenery(lineArray[a]));
        }
    }

    public static TRSceneries instance()
    {
        if (TRSceneries._instance == null)
        {
            TRSceneries._instance = new TRSceneries();
        }
        return TRSceneries._instance;
    }

    /// <summary>
    /// Linear scan that returns the first scenery with a matching ID, or null if none matches.
    /// </summary>
    public TRScenery sceneryWithID(int sceneryID)
    {
        foreach (TRScenery scenery in this.sceneries)
        {
            if (scenery.sceneryID == sceneryID)
                return scenery;
        }
        return null;
    }
}

/*
 * Tracks how many parts the player holds for each engine id and saves them in two formats: a
 * hand-built JSON-style dictionary and the NBUtils block format. TRPartsInfo holds one engine's
 * count; TRParts keeps the list on a static singleton and merges additions by engine id.
 */
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using MiniJSON;

public class TRPartsInfo {
	public int engineId;
	public int count;
	
	public TRPartsInfo(int eID, int parts = 0) {
		this.engineId = eID;
		this.count = parts;
	}

    /// <summary>
    /// Only keys present in the input are applied; a failed parse sets that field to 0.
    /// </summary>
    public void FromDict(Dictionary<string, object> args) {
        if (args.ContainsKey("eID")) Int32.TryParse(args["eID"].ToString(), out this.engineId);
        if (args.ContainsKey("c")) Int32.TryParse(args["c"].ToString(), out this.count);
    }
    public void FromBlock(string block) {
        if (block.HasBlock("eID")) System.Int32.TryParse(block.GetBlock("eID"), out this.engineId);
        if (block.HasBlock("c")) System.Int32.TryParse(block.GetBlock("c"), out this.count);
    }
    public string ToBlock() {
        StringBuilder builder = new StringBuilder();
        builder.Append(NBUtils.blockStr("eID", this.engineId));
        builder.Append(NBUtils.blockStr("c", this.count));
        return builder.ToString();
    }

    public string ToDict() {
        return "{" +
            "\"eID\":" + this.engineId +
            ",\"c\":" + this.count +
            "}";
    }
}

public class TRParts
{
	public List<TRPartsInfo> _parts = new List<TRPartsInfo>();
	
	public static TRParts instance = new TRParts();
	
	public static int craftCostForEngineID(int engineID) {
        TREngineInfo eng = new TREngineInfo(engineID);
		// The same base value as engineCost, divided by 12 and rounded up: a value of 9 costs
		// ceil(0.75) = 1.
		return Mathf.CeilToInt((eng.maxCars + (eng.speed*eng.fuelCapacity))/12);
	}
	
	public static List<TRPartsInfo> parts { get { return instance._parts; } }
	
	public static int partsCount() {
        int count = 0;
        foreach (TRPartsInfo c in TRParts.parts) {
            count += c.count;
        }
        return count;	
    }
    
    public static void FromDict(Dictionary<string, object> args) {
        TRGame.Log(MiniJsonExtensions.toJson(args));
        TRParts.instance._parts.Clear();
        // Keys are ignored; each value must be a dictionary or the cast throws.
        foreach (KeyValuePair<string, object> c in args) {
            TRPartsInfo newParts = new TRPartsInfo(0);
            newParts.FromDict((Dictionary<string, object>)c.Value);

            TRParts.instance._parts.Add(newParts);
        }
    }
    public static void FromBlock(string block) {

        TRParts.instance._parts.Clear();

        // Expects pcount followed by blocks p0 to p(pcount-1), as ToBlock writes them; a
        // non-numeric pcount throws.
        if (block.HasBlock("pcount")) {
            int partsCount = int.Parse(block.GetBlock("pcount"));

            for (int i = 0; i < partsCount; i++) {
                string partBlock = block.GetBlock("p"+i);

                TRPartsInfo newParts = new TRPartsInfo(0);
                newParts.FromBlock(partBlock);

                TRParts.instance._parts.Add(newParts);
            }
        }
    }
    public static string ToBlock() {
        StringBuilder builder = new StringBuilder();
        builder.Append(NBUtils.blockStr("pcount", TRParts.parts.Count));

        for (int i = 0; i < TRParts.parts.Count; i++ ) {
            builder.Append(NBUtils.blockStr("p"+i, TRParts.parts[i].ToBlock()));
        }

        return builder.ToString();
    }
    public static string ToDict() {
        string args = "{";
        for (int i = 0; i < TRParts.parts.Count; i++) {
            // Entries are keyed by engine id; addParts merges by id, so lists built through it
            // give unique keys.
            args +=  "\"" + TRParts.parts[i].engineId + "\":" + TRParts.parts[i].ToDict();
            if (i < TRParts.parts.Count - 1)
                args += ",";
        }
        args += "}";
        return args;
    }

    public static TRPartsInfo partsForEngineID(int engineID) {
        foreach (TRPartsInfo p in TRParts.instance._parts) {
            if (p.engineId == engineID)
                return p;
        }

        // No entry exists for this id.
        return null;
    }

    public static void addParts(int engineId, int num) {
        TRPartsInfo parts = TRParts.partsForEngineID(engineId);
        // The first addition for an id creates its entry; later ones add to its count.
        if (parts == null) {
            parts = new TRPartsInfo(engineId, num);
            TRParts.instance._parts.Add(parts);
        } else {
            parts.count += num;
        }
    }
}

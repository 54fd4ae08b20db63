/*
 * Holds one city parsed from a comma-separated row: ID, region, name, scenery and station IDs,
 * plus map positions for its dot and label. It keeps the city's layover jobs and writes them to
 * block and JSON-like text. weightToCity scores a destination by distance and unlock state.
 * updateShouldShow reveals a locked city when a track joins it to an unlocked one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

// Handles Singular Cities
// -----------

public class TRCity
{
    public TRCityDot cityDot;
    public int maxLayovers = 5;
    public int cityID;
    public string name;
    public int cityLvl = 1;
    
    public int sceneryID;
    public int stationID;
    
    public bool unlocked;
    public bool shouldShow;
    
    public string region;
    
    public System.DateTime lastContact;
    
    public List<TRJobInfo> layovers = new List<TRJobInfo>();
    
    public TRCity(string cityString)
    {
        string[] args = cityString.Split(new char[]{','});
        cityID = int.Parse(args[0]);
        region = args[1];
        name = args[2];
        sceneryID = int.Parse(args[3]);
        stationID = int.Parse(args[4]);
        
        // Columns 5-6 give the dot position and columns 7-8 the label position; x is shifted by
        // mapCoordDiff and y is negated and then shifted by the same amount.
        cityDot = new TRCityDot(name,new Vector2(float.Parse(args[5], CultureInfo.InvariantCulture)-TRUtils.mapCoordDiff(),float.Parse(args[6], CultureInfo.InvariantCulture)*-1+TRUtils.mapCoordDiff()), new Vector2(float.Parse(args[7], CultureInfo.InvariantCulture)-TRUtils.mapCoordDiff(),float.Parse(args[8], CultureInfo.InvariantCulture)*-1+TRUtils.mapCoordDiff()));
    }
    /// <summary>
    /// Returns 0 once lastContact is later than the contract seed time; otherwise returns
    /// lastContact's minute, 0 to 59.
    /// </summary>
    public int contractAddition() {
      if (TRUtils.contractSeed() < NBUtils.ToUnixTimestamp(lastContact)) {
        return 0;
      }
      return lastContact.Minute;
    }
    
    // FROM DICT
    public void FromDict(Dictionary<string, object> args) {
    }
    public void FromBlock(string block) {
        // "mlo" is required, while "jcount" is optional; ToBlock writes jcount only when there are
        // layovers, which matches this check.
        maxLayovers = int.Parse(block.GetBlock("mlo"));
        if (block.HasBlock("jcount")) {
          int count = int.Parse(block.GetBlock("jcount"));
          for (int j = 0; j < count; j++)
          {
              TRJobInfo job = new TRJobInfo(block.GetBlock("j"+j));
              layovers.Add(job);
          }
        }
    }
    public string ToDict() {
      string data = "{\"jobs\":[";
      for (int i = 0; i < layovers.Count; i++) {
        if (i>0) {
          data+=",";
        }
        data += layovers[i].ToDict();
      }
      data += "],\"mlo\":"+maxLayovers+"}";
      return data;
    }
    public string ToBlock() {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.Append( "id".blockStr(cityID) );
      sb.Append( "mlo".blockStr(maxLayovers) );
      // Jobs
      if (layovers.Count > 0) {
        sb.Append( "jcount".blockStr(layovers.Count ) );
        for (int i = 0; i < layovers.Count; i++) {
            sb.Append( ("j"+i).blockStr(layovers[i].ToBlock()) );
        }
      }
      return sb.ToString();
    }
    
    /// <summary>
    /// Example: at distance 1000, nearFactor is 20000 and the base weight is 20010. An unlocked
    /// destination gives 200100 and a locked one gives 4002. The same city gives 0, and distances
    /// over 3000 make nearFactor negative.
    /// </summary>
    public int weightToCity(TRCity destCity) {
        if (destCity.cityID == cityID) {
            return 0;
        }
        int distance = TRUtils.cityDistance(cityID,destCity.cityID);
        
        int maxDist = 3000;
        
        int nearFactor = 10*(maxDist-distance);
        if (nearFactor < 0) {
            TRGame.Log("negative near factor");
        }
        
        int weight = 10;
        int objWeight = ((nearFactor) + weight);
        if (destCity.unlocked) {
            objWeight *= 10;
        }
        else {
            objWeight /= 5;
        }
        return objWeight;
    }
    
    
    // ---------------
    //  load / save
    // ---------------
    private string saveCarString() {
        
        // Joins each layover's block with ";" between them.
        string saveString = string.Empty;
        bool first = true;
        foreach(TRJobInfo carInfo in layovers) {
            if (!first) {
                saveString += ";";
            }
            first = false;
            saveString += carInfo.ToBlock();
        }
        return saveString;
    }
    
    /// <summary>
    /// Uses new, so this hides object.ToString; calls made through an object reference still use
    /// the base version. Returns null for locked cities.
    /// </summary>
    public new string ToString() {
        if (!unlocked) {
          return null;
        }
        return cityID.ToString()+","+cityLvl.ToString()+","+saveCarString();
    }
    
    
    /// <summary>
    /// A city is shown if it is unlocked, or if any track touching it has an unlocked city at
    /// either end.
    /// </summary>
    public void updateShouldShow() {
        shouldShow = false;
        if (unlocked) {
          shouldShow = true;
          return;
        }
        foreach(TRTrack track in TRTracks.tracksWithCityID(cityID)) {
          foreach(TRCity city in TRCities.citiesOnTrack(track)) {
            if (city.unlocked) {
              shouldShow = true;
              return;
            }
          }
        }
        
    }
    
    
    // What Dot Needs to Redraw
    public void Redraw() {
      cityDot.updateCity(this);
    }
    
    // Functionality
    //---------------
    
    // Unlock City
    public void unlockCity() {
      shouldShow = true;
      unlocked = true;
    }
    
    // Layover Count
    public int layoverCount() {
      // Counts cars, not jobs: two jobs with 2 and 3 cars give 5.
      int count = 0;
      for(int i = 0;i < layovers.Count; i++) {
        count += layovers[i].numCars;
      }
      return count;
    }
}

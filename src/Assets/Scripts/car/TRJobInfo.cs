using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Sorts jobs farthest from inCity first. Equal distances to one destination put the higher fare
/// first; otherwise they sort by destination name. inCity must be set before sorting.
/// </summary>
public class TRJobDistCompare : IComparer<TRJobInfo>
{
    public TRCity inCity;
    
    public TRJobDistCompare() {
    }

    int IComparer<TRJobInfo>.Compare(TRJobInfo a, TRJobInfo b)
    {
        
        // Make a comparre algo
        int aDist = TRUtils.cityDistance(inCity.cityID,a.endCityID);
        int bDist = TRUtils.cityDistance(inCity.cityID,b.endCityID);
        
        if (aDist == bDist) {
            if (a.endCityID == b.endCityID) {
                int aFare = TRUtils.tripFare(a.startCityID,a.endCityID);
                int bFare = TRUtils.tripFare(b.startCityID,b.endCityID);
                
                if (aFare == bFare) {
                    return 0;
                }
                
                if (aFare > bFare) {
                    return -1;
                }
                return 1;
            }
            return string.Compare(TRCities.cityWithID(a.endCityID).name,TRCities.cityWithID(b.endCityID).name);
        }
        
        // this is the sorting algo...
        if (aDist > bDist) {
            return -1;
        }
        return 1;
    }
    
}

//--------------------------------
//-- TRJob
//--------------------------------
// This class contains a job for a TRCar's TRRoute.
// This information should be saved in the game.
public class TRJobInfo
{
    public int carID;
    public string name;
    public string type;
    public string imgName;
    
    public int startCityID;
    public int endCityID;
    public TRJobType jobType;
    
    public float valueModifier;
    
    public int numCars;
    
    // I wonder if this is too clunky with the seed being in the file along with the JOB, but I think it will work?
    // If a car's passenger AREN'T the same when it comes back into a station... I think the player will realize something
    //  is off (and maybe exploit it). (for example, if the passengers always come and go in the same order, then they
    //  could theoretically depower them cyclically to remove passengers as they see fit... I think I'll not put this
    //  behavior in.
    // I am aware that the seed could be gamed if the player sees the seed numbers.... We will def turn em off for final
    //  release build.
    public int passSeed;
    
    public DateTime startTime;
    
    /// <summary>
    /// JSON form. Each value is parsed from ToString, so numbers or numeric strings both work. A
    /// missing "t" means Standard.
    /// </summary>
    public TRJobInfo(Dictionary<string, object> args) {
      carID = int.Parse(args["id"].ToString());
      TRGame.Log("Creating car id:"+carID.ToString());
      startCityID = int.Parse(args["start"].ToString());
      endCityID = int.Parse(args["end"].ToString());
      startTime = NBUtils.ConvertFromUnixTimestamp(double.Parse(args["startTime"].ToString()));
      passSeed = int.Parse(args["pSeed"].ToString());
      numCars = int.Parse(args["cars"].ToString());
      
      // If the json has a job type then set the int to that type
      if (args.ContainsKey("t")) {
        jobType = (TRJobType)int.Parse(args["t"].ToString());
      }
      else {
        jobType = TRJobType.Standard; // set it to standard (default)
      }
      
      // Must come after jobType is set, since crates override what the file gives.
      LoadFile();
    }
    
    public static int maxCars = 5;
    /// <summary>
    /// Block form: startTime is not stored, so it keeps its default.
    /// </summary>
    public TRJobInfo(string block) {
      carID = int.Parse(block.GetBlock("id"));
      startCityID = int.Parse(block.GetBlock("s"));
      endCityID = int.Parse(block.GetBlock("e"));
      passSeed = int.Parse(block.GetBlock("p"));
      numCars = int.Parse(block.GetBlock("c"));
      
      // if it has a job type then set it
      if (block.HasBlock("t")) {
        jobType = (TRJobType)int.Parse(block.GetBlock("t"));
      }
      else {
        jobType = TRJobType.Standard;
      }
      
      LoadFile();
    }
    
    public TRJobInfo(int id, int _startCityID, int _endCityID, int _numCars, TRJobType _jobType, int _passSeed) {
      carID = id;
      startCityID = _startCityID;
      endCityID = _endCityID;
      jobType = _jobType;
      passSeed = _passSeed;
      numCars = _numCars;
      
      LoadFile();
    }
    
    public static int[] activeCars;
    public static int RandomCar(System.Random rand) {
      // Read once and cached for the rest of the run.
      if (activeCars == null) {
        List<int> activeCarIDs = new List<int>();
        // Read in all the cars and make list of active ones...
        TextAsset carsFile = (TextAsset)Resources.Load("Text/cars");
        string[] carStrings = carsFile.text.Split(new char[]{'\n'});
        // Row 0 is a header.
        for (int i = 1; i < carStrings.Length; i++) {
            string[] stringArgs = carStrings[i].Split(new char[]{','});
            // Column 5 set to "y" marks a car as active; at least one row must be active, or the
            // modulo below divides by zero.
            if (stringArgs.Length > 5 && stringArgs[5].Trim()=="y") {
                TRGame.Log(stringArgs[5]);
                TRGame.Log("add");
                activeCarIDs.Add(int.Parse(stringArgs[0]));
            }
            
        }
        TRGame.Log(activeCarIDs.Count);
        activeCars = activeCarIDs.ToArray();
      }
      TRGame.Log(activeCars.Length);
      return activeCars[rand.Next()%activeCars.Length];
    }
    
    public static int numberCars() {
        TextAsset carsFile = (TextAsset)Resources.Load("Text/cars");
        string[] carStrings = carsFile.text.Split(new char[]{'\n'});
        // Counts rows after the header, including a trailing empty line.
        return carStrings.Length-1;
    }
    
    public void LoadFile() {
      TextAsset carsFile = (TextAsset)Resources.Load("Text/cars");
      string[] carStrings = carsFile.text.Split(new char[]{'\n'});
      for (int i = 1; i < carStrings.Length; i++) {
        string[] stringArgs = carStrings[i].Split(new char[]{','});
        // The length check runs first, so blank lines never reach int.Parse. If ids repeat, the
        // last matching row wins.
        if (stringArgs.Length > 4 && int.Parse(stringArgs[0])==carID) {
          name = stringArgs[1];
          type = stringArgs[2];
          imgName = stringArgs[3];
          // Invariant culture reads "1.5" the same on any device locale.
          valueModifier = float.Parse(stringArgs[4], CultureInfo.InvariantCulture);
        }
      }
      
      // Crates pay nothing: a modifier of 0 gives 0 in jobReward.
      if (jobType == TRJobType.Crate) {
          name = "Train Crate";
          type = "c";
          valueModifier = 0;
      }
      else if(jobType == TRJobType.SpecialCrate) {
          name = "Special Crate";
          type = "c";
          valueModifier = 0;
      }
    }
    
    public string ToBlock() {
      
      System.Text.StringBuilder build = new System.Text.StringBuilder();
      build.Append( "id".blockStr(carID) );
      build.Append( "s".blockStr(startCityID) );
      build.Append( "e".blockStr(endCityID) );
      
      // seed
      build.Append( "p".blockStr(passSeed) );
      
      // Num cars
      build.Append( "c".blockStr(numCars) );
      
      // Always written, so reading back keeps the job type.
      build.Append( "t".blockStr((int)jobType) );
      
      return build.ToString();
    }
    /// <summary>
    /// Keys match the dictionary constructor.
    /// </summary>
    public string ToDict() {
        return
            "{"+
            "\"id\":"+carID+",\"start\":"+startCityID+",\"end\":"+endCityID+
            ",\"startTime\":"+NBUtils.ToUnixTimestamp(startTime)+
            ",\"pSeed\":"+passSeed+",\"cars\":"+numCars+",\"t\":"+(int)jobType+
            "}";
    }
}

/*
 * Keeps the list of all cities read from the Text/cities resource and gives static access to it
 * through the most recently constructed instance, so the constructor must run before any static
 * member is used. FromDict and FromBlock rebuild the full list from the file, skipping the header
 * row and empty rows, then mark each saved city unlocked and load its saved data. ToBlock and
 * ToDict write only unlocked cities. The visibleCities and openCities properties build a new
 * filtered list on each call.
 */
using System.Collections.Generic;
using UnityEngine;

public class TRCities
{
    public static TRCities instance;
    
    public List<TRCity> _cities = new List<TRCity>();
    
    public TextAsset cityFile;
    
    public TRCities() {
        cityFile = (TextAsset)Resources.Load("Text/cities");
        instance = this;
    }
    
    // Static members to access instance
    // ---------------
    
    
    // This should be the saved list of cities
    public static List<TRCity> cities {
        get {
            return instance._cities;
        }
    }
    
    // This should be a list of the visable cities
    public static List<TRCity> visibleCities {
        get {
            List<TRCity> list = new List<TRCity>();
            foreach (TRCity city in instance._cities) {
                if (city.unlocked || city.shouldShow) {
                    list.Add(city);
                }
            }
            return list;
        }
    }
    
    public static List<TRCity> openCities {
      get {
            List<TRCity> list = new List<TRCity>();
            foreach (TRCity city in instance._cities) {
                if (city.unlocked) {
                    list.Add(city);
                }
            }
            return list;
      }
    }
    
    // STATIC FROM DICT
    //---------------------
    public static void FromDict(Dictionary<string, object> args) {
      instance._cities.Clear();
      // Row 0 is skipped as a header, and empty rows, such as one after a trailing newline, are
      // skipped too.
      string[] items = instance.cityFile.text.Split(new char[]{'\n'});
      for (int j = 1; j < items.Length; j++)
      {
        if (items[j]==string.Empty) {
          continue;
        }
        instance._cities.Add(new TRCity(items[j]));
      }
      
      TRGame.Log(args.toJson());
      foreach (KeyValuePair<string, object> kv in args)
      {
          TRGame.Log(kv);
          // Each key is a city ID; being present in the save is what unlocks the city.
          TRCity city = TRCities.cityWithID(int.Parse(kv.Key));
          city.unlocked = true;
          city.FromDict(kv.Value as Dictionary<string, object>);
      }
    }
    
    // STATIC FROM BLOCK
    //---------------------
    public static void FromBlock(string block) {
      instance._cities.Clear();
      string[] items = instance.cityFile.text.Split(new char[]{'\n'});
      for (int j = 1; j < items.Length; j++)
      {
        if (items[j]==string.Empty) {
          continue;
        }
        instance._cities.Add(new TRCity(items[j]));
      }
      
      // "ccount" tells how many city blocks follow, named c0 to c(count-1).
      int count = int.Parse(block.GetBlock("ccount"));
      for (int i = 0; i < count;i++) {
          string cityBlock = block.GetBlock("c"+i);
          int cityID = int.Parse(cityBlock.GetBlock("id"));
          TRCity city = TRCities.cityWithID(cityID);
          city.unlocked = true;
          city.FromBlock(cityBlock);
      }
    }
    
    // STATIC TO BLOCK
    //---------------------
    public static string ToBlock() {
      // This is the block...
      
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      
      // Numbers only the saved cities, so skipped locked cities leave no gaps. For example, with
      // cities unlocked, locked, unlocked, the output is c0, c1 and ccount 2.
      int count = 0;
      // For each of the cities...
      for (int i = 0; i < cities.Count; i++) {
        // This city is saved
        TRCity city = cities[i];
        
        if (!city.unlocked) { // we unlocked it...
            continue;
        }
        
        sb.Append( ("c"+count).blockStr( city.ToBlock() ) );
        count++;
      }
      sb.Append( "ccount".blockStr(count) );
      
      return sb.ToString();
    }
    // STATIC TO DICT
    //---------------------
    public static string ToDict() {
      string data = "{";
      // For each of the cities...
      for (int i = 0; i < cities.Count; i++) {
        // This city is saved
        if (cities[i].unlocked) {
          // The string starts as "{" with length 1, so a comma goes before every entry except the
          // first.
          if (data.Length>1) {
            data+=",";
          }
          data += "\""+cities[i].cityID+"\":"+cities[i].ToDict();
        }
      }
      data+="}";
      return data;
    }
    
    
    // Get a city from ID
    public static TRCity cityWithID(int cityID) {
      // Linear search that returns the first city with a matching ID, or null when there is none.
      foreach(TRCity city in instance._cities) {
        if (city.cityID == cityID) {
          return city;
        }
      }
      
      return null;
    }
    
    // Find all cities attached to a track
    public static List<TRCity> citiesOnTrack(TRTrack track) {
      // Returns the track's A city then its B city; an ID not found in the list gives a null
      // entry.
      return new List<TRCity>(){cityWithID(track.cityAID), cityWithID(track.cityBID)};
    }
}

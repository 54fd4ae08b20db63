/*
 * TRCrateInfo is one stack of crates at a level; a level above 0 is a normal crate, and any other
 * level is counted as special. TRCrates is a static singleton that holds the stacks plus two
 * cached totals. FromDict and FromBlock recompute these totals from scratch, and addCrate updates
 * them step by step, so the totals and the list must change together. Both serialize the stacks as
 * block text or as a JSON-like array.
 */
using UnityEngine;
using System.Collections.Generic;

public class TRCrateInfo {
  
  public int level;
  public int num;
  
  public TRCrateInfo(int _level, int _num) {
    level = _level;
    num = _num;
  }
  
  /// <summary>
  /// A missing key leaves that field at 0.
  /// </summary>
  public TRCrateInfo(Dictionary<string, object> dict) {
    if (dict.ContainsKey("l")) {
      level = int.Parse(dict["l"].ToString());
    }
    
    if (dict.ContainsKey("c")) {
      num = int.Parse(dict["c"].ToString());
    }
  }
  
  public TRCrateInfo(string block) {
    if (block.HasBlock("l")) {
      level = int.Parse(block.GetBlock("l"));
    }
    if (block.HasBlock("c")) {
      num = int.Parse(block.GetBlock("c"));
    }
  }
  
  public static int maxCrateLvl = 20;
  
  public string ToBlock() {
    System.Text.StringBuilder sb = new System.Text.StringBuilder();
    sb.Append( "l".blockStr(level) );
    sb.Append( "c".blockStr(num) );
    return sb.ToString();
  }
  public string ToDict() {
    return "{\"l\":"+level+",\"c\":"+num+"}";
  }
  
  /// <summary>
  /// A flat cost of 10, whatever the crate's level.
  /// </summary>
  public int openCost() {
    return 10;
  }
}

public class TRCrates {
  
  public static TRCrates instance = new TRCrates();
  
  /// <summary>
  /// Cached totals of normal and special crates; they must be updated whenever _crates changes.
  /// </summary>
  private int _numCrates;
  private int _numSpecialCrates;
  
  public List<TRCrateInfo> _crates = new List<TRCrateInfo>();
  
  public TRCrates() {
  }
  
  
  // Static members to access instance
  // ---------------
  public static List<TRCrateInfo> crates {
    get {
      return instance._crates;
    }
  }
  
  public static int crateCount() {
    return instance._numCrates;
  }
  public static int specialCrateCount() {
    return instance._numSpecialCrates;
  }
  public static int totalCrateCount() {
    return crateCount()+specialCrateCount();
  }
  
  public static TRCrateInfo getCrate() {
    TRGame.Log("TRCrateInfo.getCrate()");
    if (totalCrateCount() == 0) {
        return null;
    }
    
    // The search starts at a random stack and wraps around, so it returns the first normal stack
    // that has crates at or after that point. When only special crates remain, the loop finds none
    // and returns null.
    int start = UnityEngine.Random.Range(0,crates.Count); // where the search starts
    for (int i = 0; i < crates.Count; i++) {
      TRCrateInfo info = crates[(start+i)%crates.Count];
      if (info.num > 0 && info.level > 0) {
          return info;
      }
    }
    
    return null;
  }
  
  public static TRCrateInfo getSpecialCrate() {
    foreach(TRCrateInfo info in crates) {
        // Returns the first stack with a negative level that still has crates.
        if (info.level<0 && info.num > 0) {
            return info;
        }
    }
    return null;
  }
  
  
  // STATIC FROM DICT
  //---------------------
  public static void FromDict(List<object> args) {
    // Totals and list are cleared before loading, so loading replaces the old state instead of
    // adding to it.
    instance._numCrates = 0;
    instance._numSpecialCrates = 0;
    instance._crates.Clear();
    for (int i = 0; i < args.Count; i++) {
      TRCrateInfo cInfo = new TRCrateInfo(args[i] as Dictionary<string, object>);
      instance._crates.Add(cInfo);
    }
    
    foreach(TRCrateInfo crate in crates) {
        if (crate.level > 0) {
          instance._numCrates += crate.num;
        }
        else {
          instance._numSpecialCrates += crate.num;
        }
    }
  }
  
  // STATIC FROM BLOCK
  //---------------------
  public static void FromBlock(string block) {
    instance._numCrates = 0;
    instance._numSpecialCrates = 0;
    instance._crates.Clear();
    // With no "ccount", the crate list stays empty.
    if (block.HasBlock("ccount")) {
    
      int count = int.Parse(block.GetBlock("ccount"));
      for (int i = 0; i < count;i++) {
          string crateBlock = block.GetBlock("c"+i);
          TRCrateInfo cInfo = new TRCrateInfo(crateBlock);
          instance._crates.Add(cInfo);
          if (cInfo.level > 0) {
            instance._numCrates += cInfo.num;
          }
          else {
            instance._numSpecialCrates += cInfo.num;
          }
      }
      
    }
  }
  
  // STATIC TO BLOCK
  //---------------------
  public static string ToBlock() {
    // This is the block...
    System.Text.StringBuilder build = new System.Text.StringBuilder();
    
    // Add each of the crates to the block.
    // Num Crates
    build.Append( "ccount".blockStr(crates.Count) );
    // Each Crate
    for (int i = 0; i < crates.Count; i++) {
      // Stacks are written as c0 to c(count-1), which is the order FromBlock reads them back.
      build.Append( ("c"+i).blockStr(crates[i].ToBlock()) );
    }
    
    return build.ToString();
  }
  
  public static string ToDict() {
      
      string data = "[";
      for (int i = 0; i < crates.Count; i++) {
        data += crates[i].ToDict();
        // A comma goes between entries but not after the last one.
        if (i < crates.Count-1) {
          data+=",";
        }
      }
      
      data += "]";
      
      return data;
  }
  
  
  /// <summary>
  /// A negative num takes crates away. For example, with 2 crates at level 3, addCrate(3,-2) lowers
  /// the normal total by 2 and removes the stack, since it reaches 0. The i-- keeps the loop from
  /// skipping the next stack after a removal. A new stack is added only when no stack matched and
  /// num is positive.
  /// </summary>
  public static void addCrate(int level, int num) {
    if (level > 0) {
      instance._numCrates += num;
    }
    else{
      instance._numSpecialCrates += num;
    }
    
    bool found = false;
    for(int i = 0; i < instance._crates.Count; i++){
      TRCrateInfo crate = instance._crates[i];
      if (crate.level == level) {
        crate.num += num;
        if (crate.num <= 0) {
          instance._crates.Remove(crate);
          i--;
        }
        found = true;
      }
    }
    
    if (!found && num>0) {
      instance._crates.Add(new TRCrateInfo(level,num));
    }
    
    // Refreshes the HUD after every change, so TRGame.instance must exist when this is called.
    TRGame.instance.gameHud.refresh();
  }
}

/*
 * Loads the track table into a list reached through the static instance, and records which tracks
 * are built, their owner train id and numCarsLastRepair. Loading a save first resets every track
 * to unbuilt with owner -1, then reapplies each saved track by id; saving writes only built
 * tracks. TRTrackLine draws a track's pieces on the map in the look that fits its state, and
 * TRTrainMap is a train's clickable marker.
 */
using System.Collections.Generic;
using UnityEngine;

// The track table (Text/tracks) and which tracks are built and owned.
public class TRTracks
{
    public static TRTracks instance;

    public List<TRTrack> _tracks = new List<TRTrack>();

    public TRTracks()
    {
        instance = this;
        string[] rows = ((TextAsset)Resources.Load("Text/tracks")).text.Split('\n');
        // Row 0 is skipped as a header and blank rows are dropped; Trim also strips a trailing
        // carriage return.
        for (int i = 1; i < rows.Length; i++)
        {
            if (rows[i].Trim().Length > 0)
            {
                _tracks.Add(new TRTrack(rows[i].Trim()));
            }
        }
    }

    /// <summary>
    /// Needs the constructor to have run, since every static lookup goes through this.
    /// </summary>
    public static List<TRTrack> tracks { get { return instance._tracks; } }

    public static TRTrack trackWithID(int id)
    {
        return tracks.Find(t => t.trackID == id);
    }

    public static List<TRTrack> tracksWithCityID(int cityID)
    {
        return tracks.FindAll(t => t.cityAID == cityID || t.cityBID == cityID);
    }

    public static TRTrack trackBetweenCities(int a, int b)
    {
        // Either city order matches: (52, 54) finds a track stored as 54 to 52.
        return tracks.Find(t => (t.cityAID == a && t.cityBID == b) || (t.cityAID == b && t.cityBID == a));
    }

    public static int UnlockedCount()
    {
        return tracks.FindAll(t => t.unlocked).Count;
    }

    // some track owned by the train touches the city
    public static bool cityOnRRTrack(int cityID, int trainID)
    {
        return tracksWithCityID(cityID).Exists(t => t.ownerID == trainID);
    }

    // built tracks: id, owner and wear
    public static void FromBlock(string block)
    {
        foreach (TRTrack t in tracks)
        {
            t.unlocked = false;
            // -1 marks a track with no owner.
            t.ownerID = -1;
            t.numCarsLastRepair = 0;
        }
        int count = int.Parse(block.GetBlock("tcount"));
        for (int i = 0; i < count; i++)
        {
            string b = block.GetBlock("t" + i);
            // Each saved id must be in the table loaded by the constructor.
            TRTrack t = trackWithID(int.Parse(b.GetBlock("id")));
            t.unlockTrack();
            t.ownerID = int.Parse(b.GetBlock("o"));
            t.numCarsLastRepair = int.Parse(b.GetBlock("n"));
        }
    }

    public static string ToBlock()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        int count = 0;
        foreach (TRTrack t in tracks)
        {
            if (!t.unlocked) continue;
            // Entries are numbered only across built tracks, so t0 to tcount minus 1 have no gaps.
            sb.Append(("t" + count).blockStr("id".blockStr(t.trackID) + "o".blockStr(t.ownerID) + "n".blockStr(t.numCarsLastRepair)));
            count++;
        }
        sb.Append("tcount".blockStr(count));
        return sb.ToString();
    }
}

// The map's line for a track: faint when not built, white when built, the owner's colour when owned.
public class TRTrackLine : FContainer
{
    public TRTrack track;
    public bool occupied;
    public TRTrainInfo occTrain;
    List<FSprite> _lines = new List<FSprite>();

    public TRTrackLine(TRTrack track)
    {
        this.track = track;
        // Back-reference that lets the track reach its map line.
        track.mapLine = this;
        foreach (TRTrackPiece piece in track.pieces)
        {
            FSprite line = new FSprite("Images/line1");
            // Anchored at its left end on point1 and stretched to the piece's length.
            line.anchorX = 0;
            line.SetPosition(piece.point1);
            line.width = piece.dist;
            line.height = 2;
            // atan2 gives radians counter-clockwise from +x; the value is converted to degrees and
            // negated for the sprite's rotation. Example: a piece rising at 45° gets -45.
            line.rotation = -Mathf.Atan2(piece.point2.y - piece.point1.y, piece.point2.x - piece.point1.x) * 180f / Mathf.PI;
            _lines.Add(line);
            AddChild(line);
        }
        redrawTrack();
    }

    public void redrawTrack(TRTrainMap tm = null)
    {
        occupied = tm != null;
        occTrain = occupied ? tm.trainInfo : null;
        // An owner of -1, or any id with no matching train, finds null and leaves the line white.
        TRTrainInfo owner = TRPlayer.TrainInfoWithId(track.ownerID);
        isVisible = track.shouldShow || track.unlocked;
        foreach (FSprite line in _lines)
        {
            line.SetElementByName(track.unlocked ? "Images/line1" : "Images/line2");
            line.color = (track.unlocked && owner != null) ? owner.trainColor : Color.white;
            // A built track fades with its Health; an unbuilt one is half transparent.
            line.alpha = track.unlocked ? track.Health : 0.5f;
        }
    }
}

// A train's marker on the map, in the train's colour.
public class TRTrainMap : FContainer
{
    public TRTrainInfo trainInfo;
    FSprite _img;

    public TRTrainMap(TRTrainInfo ti)
    {
        trainInfo = ti;
    }

    public void addImg()
    {
        // Only one sprite per marker, however often this is called.
        if (_img != null) return;
        _img = new FSprite("map_train");
        _img.color = trainInfo.trainColor;
        AddChild(_img);
    }

    public bool trainClicked(FTouch t)
    {
        // False until addImg has run; the hit area is the sprite's rect grown by 4.
        return _img != null && _img.textureRect.CloneWithExpansion(4).Contains(_img.GlobalToLocal(t.position));
    }
}

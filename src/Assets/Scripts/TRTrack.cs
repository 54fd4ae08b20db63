/*
 * Models rail tracks between two cities as polylines of straight pieces parsed from table strings,
 * and places trains along them. TRTrackPiece converts two map points into screen coordinates,
 * stores its length and tests touches against its bounding box. TRTrack builds the pieces, sums
 * their lengths into distance and derives costs from that distance. It maps a distance traveled
 * from either end city to a position and a coarse heading. scaleTrack stores the scale that
 * positionTrain multiplies in, so positions reflect the last scale set.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class TRTrackPiece : FContainer
{
    public FRepeatSprite _img;
    public Vector2 point1;
    public Vector2 point2;
    public float dist;
    private float _angle;
    
    System.Random _rand = new System.Random();

    public TRTrackPiece(string p1, string p2)
    {
        // Points are "x.y"; y is flipped and both axes shifted by mapCoordDiff. Example: "100.50"
        // becomes (100 - d, -50 + d) for d = mapCoordDiff.
        string[] p1parts = p1.Split(new char[]{'.'});
        this.point1 = new Vector2(float.Parse(p1parts[0]) - TRUtils.mapCoordDiff(), float.Parse(p1parts[1]) * -1 + TRUtils.mapCoordDiff());
        string[] p2parts = p2.Split(new char[]{'.'});
        this.point2 = new Vector2(float.Parse(p2parts[0]) - TRUtils.mapCoordDiff(), float.Parse(p2parts[1]) * -1 + TRUtils.mapCoordDiff());

        float a = point1.x - point2.x;
        float b = point1.y - point2.y;

        // Euclidean length, unaffected by the flip and shift.
        this.dist = (float)Math.Sqrt((a * a) + (b * b));
        this._angle = Mathf.Atan2(point2.y - point1.y, point2.x - point1.x) * 180 / Mathf.PI;
    }

    public void addImg(bool isUnlocked = true, float health = 1)
    {
        if (this._img == null)
        {
        }
    }
    public void remImg()
    {
        if (this._img != null)
        {
            this.RemoveChild(this._img);
            this._img = null;
        }
    }

    public void updateTrack(bool isUnlocked = true, float health = 1)
    {
        if (this._img == null)
            return;

        // Locked tracks switch to the second line image at half alpha.
        this._img.element = Futile.atlasManager.GetElementWithName(isUnlocked ? "Images/line1" : "Images/line2");
        
        if (!isUnlocked)
        {
            this._img.alpha = 0.5f;
        }
        else
        {
            this._img.alpha = 1f;
        }
    }

    public bool pieceClicked(FTouch touch)
    {
        if (this.container == null)
        {
            TRGame.Log("track piece doesn't have a container!");
            return false;
        }

        // The test uses the axis-aligned box of the two points, so a diagonal piece also reacts to
        // touches beside the line inside that box.
        Vector2 myPoint = this.GlobalToLocal(touch.position);

        float x = this.point1.x;
        float w = this.point2.x - this.point1.x;
        float y = this.point1.y;
        float h = this.point2.y - this.point1.y;

        if (this.point2.x < x)
        {
            x = this.point2.x;
            w = this.point1.x - this.point2.x;
        }
        if (this.point2.y < y)
        {
            y = this.point2.y;
            h = this.point1.y - this.point2.y;
        }
        
        // Fix the line so we can click it
        if (w == 0)
        {
            // A vertical piece would have zero width, so it gets a 10-wide box starting 4 left of
            // the line.
            w = 10;
            x -= 4;
        }
        if (h == 0)
        {
            // A horizontal piece gets a 10-high box starting 5 below the line.
            h = 10;
            y -= 5;
        }

        return new Rect(x, y, w, h).Contains(myPoint);
    }

    private Color randColor()
    {
        return new Color((float)_rand.NextDouble(), (float)_rand.NextDouble(), (float)_rand.NextDouble(), 1f);
    }
}


public class TRTrack
{

    public float distance;
    public int trackID;
    public int cityAID;
    public int cityBID;
    public int sceneryID;
    public bool unlocked;
    public bool shouldShow; // Show on map

    public List<TRTrackPiece> pieces = new List<TRTrackPiece>();

    public int ownerID = -1;

    public string name;
    /// <summary>
    /// At 20 or more, Health reports 0.5.
    /// </summary>
    public int numCarsLastRepair;
    /**
     * This property is maintained by TRMap
     */
    public TRTrackLine mapLine;

    /// <summary>
    /// Set by scaleTrack and multiplied into positionTrain results.
    /// </summary>
    float _scale = 1f;

    public TRTrack(string trackString)
    {
        string[] components = trackString.Split(new char[]{','});
        this.trackID = Int32.Parse(components[0]);
        this.cityAID = Int32.Parse(components[1]);
        this.cityBID = Int32.Parse(components[2]);
        this.sceneryID = Int32.Parse(components[3]);
        
        
        // n points give n - 1 pieces. Example: "0.0;3.0;3.4" gives pieces of 3 and 4 and a
        // distance of 7.
        string[] pieceArray = components[4].Split(new char[] { ';' });
        this.distance = 0;
        for (int a = 0; a < pieceArray.Length - 1; a++)
        {
            if (a + 1 < pieceArray.Length)
            {
                TRTrackPiece piece = new TRTrackPiece(pieceArray[a], pieceArray[a + 1]);
                pieces.Add(piece);
                this.distance += piece.dist;
            }
        }

        // The name is the sixth column, so it cannot contain a comma.
        this.name = components[5];
    }

    /// <summary>
    /// A locked track is still shown when any city on it is unlocked.
    /// </summary>
    public void updateShouldShow()
    {
        this.shouldShow = false;
        if (this.unlocked)
        {
            this.shouldShow = true;
        }
        else
        {
            foreach (TRCity city in TRCities.citiesOnTrack(this))
            {
                if (city.unlocked)
                {
                    this.shouldShow = true;
                    return;
                }
            }
        }
    }

    public void unlockTrack()
    {
        this.unlocked = true;
    }


    public void Redraw()
    {
        if (this.mapLine != null)
        {
            this.mapLine.redrawTrack();
        }
    }

	public virtual float Health { get { return this.numCarsLastRepair >= 20 ? 0.5f : 1f; } }
    public virtual int Cost
    {
        get
        {
            if (this.sceneryID == 11)
            {
                // Distance is truncated before multiplying, and scenery 11 costs three times as
                // much. Example: distance 12.7 gives 600, or 1800 on scenery 11.
                return (int)distance * 50 * 3;
            }
            return (int)distance * 50;
        }
    }
    /// <summary>
    /// Faster engines pay more: a 600 track with speed 0.5 gives 150 × 2 = 300.
    /// </summary>
    public int BuyCost(TREngineInfo engine) { return Mathf.CeilToInt((this.Cost / 4f) * (1f + (engine.speed*2))); }

	/// <summary>
	/// A 600 track sells for 60.
	/// </summary>
	public virtual int SellCost { get { return Mathf.CeilToInt(this.Cost / 10.0f); } }
    
    public virtual List<TRCity> cities {
        get {
            return TRCities.citiesOnTrack(this);
        }
    }
    
    public int trackEnd(int start)
    {
        // Any id other than cityAID returns cityAID.
        if (start == cityAID)
            return cityBID;
        return cityAID;
    }

    public int facing(int lastCityID)
    {
        TRCity cityA = TRCities.cityWithID(this.cityAID);
        TRCity cityB = TRCities.cityWithID(this.cityBID);

        float x1 = 0;
        float x2 = 0;
        if (lastCityID == cityAID) {
            x1 = cityA.cityDot.position.x;
            x2 = cityB.cityDot.position.x;
        } else {
            x1 = cityB.cityDot.position.x;
            x2 = cityA.cityDot.position.x;
        }

        // Returns 1 when the destination city's dot is right of the departure city's, and -1
        // otherwise, including equal x.
        return x1 < x2 ? 1 : -1;
    }

    public void scaleTrack(float newScale)
    {
        this._scale = newScale;
        foreach (TRTrackPiece piece in this.pieces)
        {
            // Every piece gets the same offset of half the screen divided by the scale, so the
            // pieces stay aligned with each other.
            piece.x = -Futile.screen.halfWidth * (1 / newScale);
            piece.y = -Futile.screen.halfHeight * (1 / newScale);
        }
    }


    public bool trackClicked(FTouch touch)
    {
        foreach (TRTrackPiece piece in this.pieces)
        {
            if (piece.pieceClicked(touch))
            {
                return true;
            }
        }

        return false;
    }
    
    /**
     * distanceTraveled is the distance that the cargo has traveled starting at the starting city (not true total distance traveled)
     * so if it is 0, zero_vector is returned, and if it is the distance of the track, the ending city position is returned
     *  
     */
    public Vector2 positionTrain(int startCity, float distanceTraveled)
    {
        // step 1 walks pieces from cityA and -1 from cityB; a city not on this track logs and
        // returns zero.
        int step = 0;
        if (startCity == this.cityAID)
            step = 1;
        else if (startCity == this.cityBID)
            step = -1;
        if (step == 0)
        {
            TRGame.Log("Position is not on this track!");
            return new Vector2(0, 0); // should never hit
        }

        // Clamped to 0..distance so the walk always lands on a piece.
        if (distanceTraveled < 0)
            distanceTraveled = 0;

        if (distanceTraveled > this.distance)
            distanceTraveled = this.distance;

        float distanceRemaining = distanceTraveled;

        TRTrackPiece piece = null;

        bool found = false;

        // Count pieces until you've found the right one
        for (int index = step == 1 ? 0 : this.pieces.Count - 1; step == 1 ? index < this.pieces.Count : index >= 0; index += step)
        {
            TRTrackPiece curPiece = this.pieces[index];

            // Subtract piece lengths until the remainder fits. Example: lengths 3 and 4 from cityA
            // with distance 5 leave 2 after the first; 2 - 4 ≤ 0 stops on the second piece.
            double d = distanceRemaining - curPiece.dist;
            piece = curPiece;
            if (d <= 0.0)
            {
                found = true;
                break;
            }

            distanceRemaining -= curPiece.dist;
        }

        // Interpolate from A-B of the current piece
        if (piece != null)
        {
            // Continuing the example, ratio 2/4 = 0.5 gives the midpoint of the second piece.
            float ratio = distanceRemaining / piece.dist;
            if (!found) // Not found: we've gone through all the piece, and wont' find it
                ratio = 1;

            // This tells us which point to start with
            Vector2 a = step == 1 ? piece.point1 : piece.point2;
            Vector2 b = step == 1 ? piece.point2 : piece.point1;
            Vector2 ret = a + (b - a) * ratio;
            ret *= this._scale;
            return ret;
        }

        // Only reached when pieces is empty.
        TRGame.Log("Train not on piece, returning zero position.");
        return new Vector2(0, 0); // if on off track or not on this one..
    }

    /// <summary>
    /// Uses the same walk as positionTrain, but returns one of eight fixed angles from the chosen
    /// piece's direction rather than its exact slope.
    /// </summary>
    public float rotationTrain(int startCity, float distanceTraveled)
    {
        int step = 0;
        if (startCity == this.cityAID)
            step = 1;
        else if (startCity == this.cityBID)
            step = -1;
        if (step == 0)
        {
            TRGame.Log("Position is not on this track!");
            return 0; // should never hit
        }

        if (distanceTraveled < 0)
            distanceTraveled = 0;

        if (distanceTraveled > this.distance)
            distanceTraveled = this.distance;

        float distanceRemaining = distanceTraveled;

        TRTrackPiece piece = null;

        bool found = false;

        // Count pieces until you've found the right one
        for (int index = step == 1 ? 0 : this.pieces.Count - 1; step == 1 ? index < this.pieces.Count : index >= 0; index += step)
        {
            TRTrackPiece curPiece = this.pieces[index];

            double d = distanceRemaining - curPiece.dist;
            piece = curPiece;
            if (d <= 0.0)
            {
                found = true;
                break;
            }

            distanceRemaining -= curPiece.dist;
        }

        // Interpolate from A-B of the current piece
        if (piece != null)
        {
            float ratio = distanceRemaining / piece.dist;
            if (!found) // Not found: we've gone through all the piece, and wont' find it
                ratio = 1;

            // This tells us which point to start with

            Vector2 a = step == 1 ? piece.point1 : piece.point2;
            Vector2 b = step == 1 ? piece.point2 : piece.point1;

            // Level pieces give 0 or 180, and vertical ones 90 when y decreases or -90 when it
            // increases. Diagonals give 45, -135 and -45, and the remaining case, with x and y
            // both decreasing, gives 135. Coincident endpoints fall into this first branch and
            // give 180.
            if (a.y == b.y)
            {
                return a.x < b.x ? 0 : 180;
            }
            else if (a.x == b.x)
            {
                return a.y > b.y ? 90 : -90;
            }
            else if (a.x < b.x && a.y > b.y)
            {
                return 45;
            }
            else if (a.x > b.x && a.y < b.y)
            {
                return -135;
            }
            else if (b.x > a.x && b.y > a.y)
            {
                return -45;
            }
            return 135;
        }

        TRGame.Log("Train not on piece, returning zero position.");
        return 0; // if on off track or not on this one..
    }
}

/*
 * Builds the on-screen sprite strip and smoke for a train engine, and loads the engine's stats
 * from the comma-separated engines table. TREngineInfo parses one table row by id and keeps a
 * loadout list of 'E'/'e' engine and 'F'/'f' tender characters, from which its getters derive
 * capacity, car limit and prices. TREngine takes an info and sets up a particle system when the
 * row has smoke. It then lays out one sprite per loadout character in addImg, and feeds smoke
 * either per frame through updateSmoke or all at once through preloadSmoke. The table text is read
 * once and cached in a static array shared by every TREngineInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Random = System.Random;

public class TREngine: FContainer 
{
    /// <summary>
    /// Set only by addImg, when the first loadout character draws a sprite and a train id was
    /// given; remImg clears it.
    /// </summary>
    public NBBitizen bitizen = null;
	
	public TREngineInfo engineInfo;
    public NBParticleDefinition pd;
    public NBParticleSystem pSystem;
	/// <summary>
	/// Time.time of the last smoke burst; updateSmoke measures its interval from here.
	/// </summary>
	private float lastSmoke = 0f;
	
	/// <summary>
	/// Sum of the absolute sprite widths laid out by addImg, reset to zero at the start of each
	/// call.
	/// </summary>
	public float engineLength = 0;

    public List<FSprite> imgs = new List<FSprite>();
    /// <summary>
    /// Owner train id; -1 means no avatar is placed on the lead engine.
    /// </summary>
    private int trainId = -1;

	public TREngine(TREngineInfo _engineInfo, bool particles = true, int parentTrainId = -1) {
		this.engineInfo = _engineInfo;
        this.trainId = parentTrainId;

        // Smoke needs a non-empty element name and both smokePos coordinates non-zero; otherwise
        // pd and pSystem stay null and every smoke method returns early.
        if(particles && engineInfo.smokeElement.Length > 0 && engineInfo.smokePos.x != 0 && engineInfo.smokePos.y != 0) {
            pd = new NBParticleDefinition(engineInfo.smokeElement);
            pd.lifetime = 5.0f;

            // The seed particle is fully transparent at both ends, so it only primes the system;
            // visible smoke comes from emitSmoke.
            pd.startColor = Color.white.CloneWithNewAlpha(0);
            pd.endColor = pd.startColor.CloneWithNewAlpha(0);

            // Example: smokePos (40, 30) puts the emitter at x = 14, y = 26.
            pd.x = engineInfo.smokePos.x / 2 - 6;
            pd.y = engineInfo.smokePos.y * 2 / 2 - 4;
			
            pd.speedX = 0;
            pd.speedY = RXRandom.Range(20,25);
			
            pd.startScale = .15f;
            pd.endScale = RXRandom.Range(0.75f, 1.5f);

            pSystem = new NBParticleSystem(200); 
            AddChild(pSystem);

            pSystem.AddParticle(pd);
        }
	}
	
	/// <summary>
	/// Every call overwrites each field it uses on the one shared pd before AddParticle, so values
	/// from a previous burst do not carry into the next.
	/// </summary>
	private void emitSmoke(float smokespeed) {
        if (pSystem == null)
            return;

		pd.startColor = Color.white;
		
		pd.lifetime = RXRandom.Range(6f, 7f);
		pd.speedY = RXRandom.Range(20,24);
		pd.speedX = 0;
		
		// Higher smokespeed pushes smoke harder toward negative x; at zero the particle rises
		// straight up without spin.
		pd.accelX = -smokespeed * RXRandom.Range(40, 50);
		pd.accelY = -RXRandom.Range(1,2);
		
		pd.rotation = RXRandom.Range(0,360);
		// Spin direction follows the sign of the parent's scaleX, so a mirrored train spins its
		// smoke the other way; the engine must already be in a container for this read.
		pd.rotSpeed = Mathf.Sign(this.container.scaleX) * smokespeed * RXRandom.Range(90, 100);
		pd.rotAccel = -smokespeed;
		
		pd.startScale = RXRandom.Range(0.05f, 0.08f);
		pd.endScale = RXRandom.Range(0.75f, 1.5f);
		
		pd.endColor = Color.gray.CloneWithNewAlpha(0);
		
		pSystem.AddParticle(pd);
	}

    /// <summary>
    /// Steps the particle system forward without waiting for frames, so smoke is already present
    /// when the engine appears: twenty bursts of four, spaced timeBetweenEmits steps apart.
    /// </summary>
    public void preloadSmoke(float smokespeed = 0) {
        if (this.pSystem == null)
            return;

        int numIterations = 20;
        float dur = (0.75f - smokespeed);
        // Emit spacing in frames at the current frame time. Example: smokespeed 0.25 and deltaTime
        // 1/60 give dur 0.5, 30 frames, so 600 HandleUpdate calls and 80 particles. When dur is
        // shorter than one frame this is zero or negative and the loop body never runs, so the
        // modulo is never reached.
        int timeBetweenEmits = (int)(dur / Time.deltaTime);
        int emitsPerTime = 4;

        for (int i = 0; i < numIterations * timeBetweenEmits; i++) {
            if(i % timeBetweenEmits == 0) {
                // do emitSmoke 4 times
                for(int j = 0; j < emitsPerTime; j++) {
                    emitSmoke(smokespeed);
                }
            }
            pSystem.HandleUpdate();
        }
    }

    public void updateSmoke(float smokespeed = 0, float volume = 1) {
        // A smokespeed of zero emits nothing; otherwise bursts come every 0.75 - smokespeed
        // seconds, e.g. every 0.5 s at 0.25.
        if (smokespeed != 0 && Time.time > lastSmoke + (0.75 - smokespeed)) {
            lastSmoke = Time.time;
            
            for (int a = 0; a < 4; a++) {
                emitSmoke(smokespeed);
            }
            // The chug only plays while no menu child is open and the map is hidden.
            if (this.engineInfo.chugSound != null && TRGame.instance.menuContainer.GetChildCount() == 0 && !TRGame.instance.isMapShowing()) {
                NBSoundManager.PlaySound(this.engineInfo.chugSound, volume);
            }
        }
    }

    /**
     * Add engine images from the left
     */
    public void addImg() {
        // Running distance from the right edge at which the next sprite starts.
        float x = 0;
        engineLength = 0;

        // This mutates the shared engineInfo loadout, and List.Remove drops only the first
        // uppercase 'F', leaving any lowercase 'f' in place.
        if (engineInfo.maxTenders == 0) {
            // Tender engine doesn't pull tenders, remove the F from the engine
            engineInfo.loadout.Remove('F');
        }

        for (int a = 0; a < engineInfo.loadout.Count; a++) {
            char c = engineInfo.loadout[a];
            string img = string.Empty;
            // Any other character yields no sprite but still uses up an index, which matters for
            // the a == 0 avatar check.
            if (c == 'e' || c == 'E') {
                // engine
                img = "engine_" + engineInfo.engineImg.ToString("000");
            } else if (c == 'f' || c == 'F') {
                // fuel
                img = "engine_" + engineInfo.engineImg.ToString("000") + "_f";
            }
            if (img.Length > 0) {
                FSprite engImg = new FSprite(img);
                // Only the first loadout character gets the avatar, and only if it produced a
                // sprite; the avatar is flipped and placed from that sprite's left edge by bitPos.
                if (a == 0 && trainId > -1) {
                    // Show actual avatar on engines
                    this.bitizen = new NBBitizen(trainId, 0);
                    this.bitizen.x = -engImg.width + engineInfo.bitPos.x;
                    this.bitizen.y = engineInfo.bitPos.y;
                    this.bitizen.scaleX = -1;
                    AddChild(this.bitizen);
                }

				// The right-bottom anchor makes each sprite extend leftward from its x. Example:
				// two 50-wide sprites sit at 0 and -50, covering -100 to 0.
				engImg.SetAnchor(1f, 0f);

                engImg.x = -x;
                // Lowercase 'e' is mirrored; flipping about the anchor moves it right of its slot,
                // so adding its width moves it back over the same span.
                if (c == 'e') {
                    engImg.scaleX = -1;
                    engImg.x += engImg.width;
                }
                x += engImg.width;
				engineLength += Mathf.Abs(engImg.width);

                this.AddChild(engImg);
                this.imgs.Add(engImg);
            }
        }
    }

    /// <summary>
    /// Undoes addImg by detaching every sprite it added and the avatar, so the next addImg starts
    /// from an empty list.
    /// </summary>
    public void remImg() {
        foreach (FSprite engImg in this.imgs) {
            this.RemoveChild(engImg);
        }
        this.imgs.Clear();
        if (this.bitizen != null) {
            this.RemoveChild(this.bitizen);
            this.bitizen = null;
        }
    }
}

/// <summary>
/// Stats for one engine id from the engines table plus a per-instance loadout; the virtual getters
/// derive totals from that loadout.
/// </summary>
public class TREngineInfo {
	public int lvl;
	public string smokeElement = string.Empty;
	
	public int engineID;
	public int engineImg;
    public string name;
    public float _speed;
    public int _maxCars;
    public int trackID;
    public Vector2 smokePos;
    public string chugSound;
    public Vector2 bitPos;

    public List<char> loadout;
    public int _fuelCapacity;

    public int maxEngines;
    public int maxTenders;
    

    public bool special;
	
	/// <summary>
	/// Split lines of the engines table, filled on the first construction and reused by all later
	/// ones.
	/// </summary>
	private static string[] cachedEngines = null;

    public TREngineInfo(int id, string loadoutStr = "E") {

        this.engineID = id;

        if (TREngineInfo.cachedEngines == null) {
			// Cache the engines table
            TextAsset file = (TextAsset)Resources.Load("Text/engines");
            TREngineInfo.cachedEngines = file.text.Split('\n');
		}

		string[] array = TREngineInfo.cachedEngines;
        // Row 0 is skipped as a header. Every row is scanned without breaking, so with duplicate
        // ids the last match wins, and a row whose first column is not an integer makes
        // Int32.Parse throw. If no row matches, fields keep their defaults and loadout stays null.
        for (int a = 1; a < array.Length; a++) {
            string[] infoArray = array[a].Split(',');
            if (Int32.Parse(infoArray[0]) == id) {
				// Columns: 0 id, 1 name, 2 level, 3 base car limit, 4 speed, 5 track, 6 smoke
				// point, 7 smoke element, 8 chug sound, 9 avatar point, 11 fuel, 12 image number,
				// 13 max engines, 14 max tenders, 15 special flag; column 10 is not read.
				this._speed = float.Parse(infoArray[4], CultureInfo.InvariantCulture);
				this._maxCars = Int32.Parse(infoArray[3]);
				this.trackID = Int32.Parse(infoArray[5]);
				this.name = infoArray[1].Trim();
				this.lvl = Int32.Parse(infoArray[2]);

                // Points are stored as "XxY" and split on 'x' into two integers.
                string[] smokePoints = infoArray[6].Trim().Split(new char[]{'x'});
				this.smokePos.x = Int32.Parse(smokePoints[0]);
				this.smokePos.y = Int32.Parse(smokePoints[1]);
				this.smokeElement = infoArray[7].Trim();
                this.chugSound = infoArray[8].Trim();

                string[] bitPoints = infoArray[9].Trim().Split(new char[]{'x'});
                this.bitPos.x = Int32.Parse(bitPoints[0]);
                this.bitPos.y = Int32.Parse(bitPoints[1]);

                // Loadout is stored here
                this.loadout = new List<char>(loadoutStr.ToCharArray());
                this._fuelCapacity = Int32.Parse(infoArray[11]);
                this.engineImg = Int32.Parse(infoArray[12]);
                this.maxEngines = Int32.Parse(infoArray[13]);
                this.maxTenders = Int32.Parse(infoArray[14]);
                this.special = Int32.Parse(infoArray[15]) > 0;
                
                TRGame.Log("Parsed engine: " + id);
            }
        }
    }

    /// <summary>
    /// Uses the default "E" loadout, so fuelCapacity and maxCars are the base values. Example: base
    /// cars 4, speed 0.5 and fuel 10 give ceil(4 + 5) = 9, and engineSellPrice gives 900.
    /// </summary>
    public static int engineCost(int engineID) {
        TREngineInfo eng = new TREngineInfo(engineID);

        return Mathf.CeilToInt(eng.maxCars + (eng.speed * eng.fuelCapacity));
    }
	public static int engineSellPrice(int engineID) {
		TREngineInfo eng = new TREngineInfo(engineID);
        return Mathf.CeilToInt(eng.maxCars + (eng.speed * eng.fuelCapacity)) * 100;
	}

    /// <summary>
    /// Reloads the table rather than using the cache, and passes the row index a as the id, so each
    /// result matches its row only where ids equal row positions.
    /// </summary>
    public static List<TREngineInfo> allEngines() {
        List<TREngineInfo> engines = new List<TREngineInfo>();

        TextAsset file = (TextAsset)Resources.Load("Text/engines");
        string[] array = file.text.Split('\n');
        for (int a = 1; a < array.Length; a++) {
            TREngineInfo engine = new TREngineInfo(a);

            engines.Add(engine);
        }
        return engines;
    }
    /// <summary>
    /// Only non-special engines (column 15 zero) at exactly this level.
    /// </summary>
    public static List<TREngineInfo> allEngines(int level) {
        List<TREngineInfo> engines = new List<TREngineInfo>();

        TextAsset file = (TextAsset)Resources.Load("Text/engines");
        string[] array = file.text.Split('\n');
        for (int a = 1; a < array.Length; a++) {
            string[] infoArray = array[a].Split(',');
            if (Int32.Parse(infoArray[2]) == level && Int32.Parse(infoArray[15]) == 0) {
                TREngineInfo engine = new TREngineInfo(a);
                
                engines.Add(engine);
            }
        }
        return engines;
    }

    /// <summary>
    /// Special engines only; upToLvl -1 disables the level cap, otherwise levels up to and
    /// including it pass.
    /// </summary>
    public static List<TREngineInfo> allSpecialEngines(int upToLvl = -1) {
        List<TREngineInfo> engines = new List<TREngineInfo>();

        TextAsset file = (TextAsset)Resources.Load("Text/engines");
        string[] array = file.text.Split('\n');
        for (int a = 1; a < array.Length; a++) {
            string[] infoArray = array[a].Split(',');
            if (Int32.Parse(infoArray[15]) > 0) {
                if (upToLvl == -1 || Int32.Parse(infoArray[2]) <= upToLvl) {
                    TREngineInfo engine = new TREngineInfo(a);

                    engines.Add(engine);
                }
            }
        }
        return engines;
    }

    /// <summary>
    /// Scales with loadout length: an "EF" loadout costs 2 × 0.5 = 1 times engineCost, truncated.
    /// </summary>
    public int upgradeCost() {
        return (int)(this.loadout.Count * 0.5f * TREngineInfo.engineCost(this.engineID));
    }

    public virtual int numEngines {
        get {
            int numEngs = 0;
            foreach (char c in this.loadout) {
                if (c == 'E' || c == 'e')
                    numEngs++;
            }
            return numEngs;
        }
    }
    
    public virtual int numFuel {
        get {
            int numFuel = 0;
            foreach (char c in this.loadout) {
                if (c == 'F' || c == 'f')
                    numFuel++;
            }
            return numFuel;
        }
    }

    public virtual int fuelCapacity {
        get {
            // Each tender adds one more base capacity: base 10 with two 'F' gives 30.
            return this._fuelCapacity + (this._fuelCapacity * this.numFuel);
        }
    }
    
    public virtual float speed {
        get {
            return this._speed;
        }
    }
    
    public virtual int maxCars {
        get {
            int numEngines = this.numEngines;

            // Each engine after the first adds half the base limit, truncated: base 5 with two
            // engines gives 7.5, returned as 7.
            return (int)(this._maxCars + (numEngines > 1 ? 0.5f * this._maxCars * (numEngines-1) : 0));
        }
    }
}

/*
 * Boots and runs the game as a MonoBehaviour. Start configures Futile's resolution levels, stages,
 * atlases and font, builds the city, track and player models and the HUD, menu and tutorial
 * containers, and hooks up Google Play Games, Unibiller purchase events and Fyber rewarded video;
 * it calls startGame last. Update drives the current page, runs HandleTrainUpdates when
 * _nextTrainUpdateTime is reached, and handles the back key and editor-only debug keys. leaveGame
 * and returnGame bracket pause and focus changes: leaveGame saves, schedules arrival notifications
 * and stores coin, bux and crate counts with a timestamp in PlayerPrefs, and returnGame reads them
 * back. Cloud-change handlers compare the "x" field of the local and cloud save blocks and reload
 * through ReloadGameData.
 */
using UnityEngine;
using System.Collections.Generic;


using System;


using System.Linq;

using System.Runtime.InteropServices;






/// <summary>
/// Start assigns the static instance, and the static helpers such as viewTrain, getCoins, getBux
/// and newRRCost go through it, so they cannot be used before Start has run.
/// </summary>
public class TRGame
    : MonoBehaviour
{

    private int _avgVideoOfferSecs = 60;
    public static TRGame instance;
    /// <summary>
    /// Static guard so that FyberInit does its setup only once per process, even if it is called
    /// again.
    /// </summary>
    private static bool triedFyberInit;
    /// <summary>
    /// Holds the latest rewarded-video offer from OnFyberAdAvailable. It is cleared when no ad is
    /// available, when a request fails and after a reward is granted. HandleVungleDlg checks it for
    /// null before starting playback.
    /// </summary>
    public static FyberPlugin.Ad videoAd;
    private TRDialog _videoLoadingDlg;
    /// <summary>
    /// True from the moment HandleVungleDlg starts an ad until HandleVideoWatched receives the
    /// finish callback.
    /// </summary>
    public static bool WatchingVideo;
    /// <summary>
    /// Stored in UTC DateTime ticks. HandleVideoWatched sets it to the finish time, and declining
    /// the offer in HandleVungleDlg sets it ten minutes into the future.
    /// </summary>
    private long _lastVideoCompleteTime;

    // menus
    public static string version = "1.1.0";
    public static string name = "PocketTrains";
    public TRPlayer playerData;
    public TRHudPage gameHud;
    public TRMenuContainer menuContainer;

    // tutorial 
    public FStage _tutStage;

    // beta
    public FStage _betaStage;
    public NBBetaPage _betaPage;

    // Tutorial foo
    public TRTutorial tutorialContainer;

    public TRMapPage _mapPage;
    public TRCities cities;
    public TRTracks tracks;
    /// <summary>
    /// Number of bux granted by HandleRewardDlg; the same value appears in the thank-you text.
    /// </summary>
    public int _videoBuxReward = 2;

    /// <summary>
    /// Time.time of the last save. HandleTrainUpdates autosaves once more than 180 seconds have
    /// passed since this value.
    /// </summary>
    public float lastSave;
    /// <summary>
    /// Starts at -2 so the first returnGame is never debounced. For example, a call at Time.time
    /// 0.5 gives a difference of 2.5, which is not under 1.
    /// </summary>
    public float lastReturn = -2;

    /// <summary>
    /// GoToPage sets this together with _currentPage.
    /// </summary>
    private TRPageType _currentPageType;
    private TRPage _currentPage;
    /// <summary>
    /// Only transitionComplete reads this; it promotes the value to _currentPage and then clears
    /// it.
    /// </summary>
    private TRPage _newPage;

    /// <summary>
    /// _stage is Futile's main stage, which holds the pages, the menu container and the HUD.
    /// _dlgStage is inserted at stage index 2, and the tutorial stage at index 3, so dialogs draw
    /// above the game and tutorials draw above dialogs.
    /// </summary>
    private FStage _stage;
    private FStage _dlgStage;

    /// <summary>
    /// Wall-clock time at which Update next calls HandleTrainUpdates. Each run of that method moves
    /// this to the earliest future trip end, or one day ahead if no trip ends sooner.
    /// </summary>
    private DateTime _nextTrainUpdateTime;
    /// <summary>
    /// Time.time threshold for HandleMinuteTimer; it moves forward 60 seconds each time it fires.
    /// </summary>
    private float _minuteTimer;

    public bool redrawLvl;
    /// <summary>
    /// Number of trains whose trip was complete during the last HandleTrainUpdates pass.
    /// </summary>
    public int arrivedTrains = 0;

    /// <summary>
    /// Set by startGame. The cloud handlers use it to choose between replacing playerData directly
    /// and doing a full ReloadGameData.
    /// </summary>
    public static bool gameStarted = false;
    /// <summary>
    /// When true, HandlePlayCloudChange ignores incoming cloud data.
    /// </summary>
    public static bool blockPlaySync;

    void Start()
    {
        // Setting this to now makes the first Update process train arrivals right away.
        _nextTrainUpdateTime = DateTime.Now;
        _minuteTimer = Time.time + 60;

        Log("Device ID:" + SystemInfo.deviceUniqueIdentifier);

        Log("TRGame init bein:");

        NBSoundManager.SetResourcePrefix("Audio/");
        NBSoundManager.Init();

        Go.defaultEaseType = EaseType.Linear;
        Go.duplicatePropertyRule = DuplicatePropertyRuleType.RemoveRunningProperty;

        FutileParams fp = new FutileParams(true, true, false, false);

        int width = Screen.width;
        int height = Screen.height;

        Log("UnityEngine.Screen.width:" + width);
        Log("UnityEngine.Screen.height:" + height);

        // Each level pairs a screen length with a display scale. The 960 level depends on both
        // dimensions: only an exact 960x540 screen, in either orientation, gets scale 3 there, and
        // every other screen gets scale 4.
        fp.AddResolutionLevel(480.0f, 2f, 1f, string.Empty);
        fp.AddResolutionLevel(900.0f, 3f, 1f, string.Empty);
        if (Mathf.Max(width, height) == 960 && Mathf.Min(width, height) == 540)
        {
            fp.AddResolutionLevel(960.0f, 3f, 1f, string.Empty);
        }
        else
        {
            fp.AddResolutionLevel(960.0f, 4f, 1f, string.Empty);
        }
        fp.AddResolutionLevel(1024.0f, 4f, 1f, string.Empty);
        fp.AddResolutionLevel(2048.0f, 8f, 1f, string.Empty);
        fp.AddResolutionLevel(1136.0f, 4f, 1f, string.Empty);
        fp.AddResolutionLevel(1334.0f, 4f, 1f, string.Empty);
        fp.AddResolutionLevel(1920.0f, 6f, 1f, string.Empty);
        fp.AddResolutionLevel(1280f, 4f, 1f, string.Empty);
        // With interpolation off, Futile uses the listed scale values as they are instead of
        // blending between levels.
        fp.shouldLerpToNearestResolutionLevel = false;

        fp.targetFrameRate = 60;

        Futile.instance.Init(fp);
        _stage = Futile.stage;
        Log("XXX Display scale: " + Futile.displayScale + " XXX");
        Log("XXX Resource scale: " + Futile.resourceScale + " XXX");
        _dlgStage = new FStage("dialog");
        // Index 2 places the dialog stage above the main stage. The TRDialogQueue node at its
        // index 0 hosts the dialogs that the static TRDialogQueue calls add and remove.
        Futile.AddStageAtIndex(_dlgStage, 2);
        _dlgStage.AddChildAtIndex(new TRDialogQueue(), 0);

        Futile.atlasManager.LoadAtlas("Atlases/game");
        Futile.atlasManager.LoadAtlas("Atlases/backgrounds");

        Futile.atlasManager.LoadImage("Images/line1");
        Futile.atlasManager.LoadImage("Images/line2");

        // Every scale branch assigns 0, so the font offset is 0 at all display scales.
        float offsetY = 0;
        if (Futile.displayScale >= 8.0f)
        {
            offsetY = 0;

        }
        else if (Futile.displayScale >= 6.0f)
        {
            offsetY = 0;
        }
        else if (Futile.displayScale >= 4.0f)
        {
            offsetY = 0;
        }
        else if (Futile.displayScale >= 3)
        {
            offsetY = 0;
        }
        else if (Futile.displayScale >= 2)
        {
            offsetY = 0;
        }

        Log("XXX Font offsetY: " + offsetY);

        Futile.atlasManager.LoadFont("silkscreen", "silkscreen", "Atlases/silkscreen", 0f, offsetY);
        // Reduces the silkscreen font's kerning by one unit. This can only run after LoadFont,
        // because the font object does not exist before then.
        Futile.atlasManager.GetFontWithName("silkscreen").textParams.kerningOffset--;


        instance = this;
        // returnGame later fetches this component with GetComponent, so it has to be added before
        // startGame triggers the first returnGame.
        Futile.instance.gameObject.AddComponent<TRGiftClient>();
        cities = new TRCities();
        tracks = new TRTracks();
        // Keeps a playerData that was already assigned, for example by a cloud-change handler that
        // ran while gameStarted was still false.
        if (playerData == null)
        {
            playerData = new TRPlayer(null);
        }

        gameHud = new TRHudPage();

        menuContainer = new TRMenuContainer();
        _stage.AddChild(menuContainer);

        // The HUD is added after the menu container, so it draws above the menus.
        _stage.AddChild(gameHud);

        _tutStage = new FStage("tutorial");
        Futile.AddStageAtIndex(_tutStage, 3);
        if (tutorialContainer == null)
        {
            tutorialContainer = new TRTutorial();
        }

        _tutStage.AddChild(tutorialContainer);


        // Activate the Google Play Games platform
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                 .Build();
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.PlayGamesPlatform.Activate();

        // Authenticate user:
        Social.localUser.Authenticate((bool success) =>
        {
        });

        initFlurry();
        initTinyAds();
        
        // The handlers are attached before Initialise so that events raised during initialisation
        // still reach them.
        Unibiller.onBillerReady += onInitialised;
        Unibiller.onPurchaseComplete += onPurchaseComplete;
        Unibiller.onPurchaseFailed += onPurchaseFailed;
        Unibiller.onPurchaseRefunded += onPurchaseRefunded;
        Unibiller.onTransactionsRestored += onTransactionsRestored;

        Unibiller.Initialise();

        FyberInit();

        // Runs last because it relies on playerData, the HUD, the menus and the TRGiftClient
        // created above.
        startGame();

    }
    public void HandlePlayAuth()
    {
    }

    public void HandlePlayAuthFailed(string authStr)
    {
        Debug.Log("### Google Play Authentication Failed: " + authStr);
    }

    public void initTinyAds()
    {
    }

    /// <summary>
    /// Shows the ad as a two-button dialog whose labels are joined with a comma, in no-then-yes
    /// order. When an icon path is given, the PNG is read from disk and shown 40 units above the
    /// text; the leading newlines in the text leave room for it.
    /// </summary>
    public static void DisplayCustomTinyAd(string adText, string noButtonText, string yesButtonText, string iconPngPath)
    {
        TRDialog dlg = new TRDialog("\n\n\n" + adText, noButtonText + "," + yesButtonText, false, TRDlgEffect.None);
        if (iconPngPath != null && iconPngPath.Length > 0)
        {
            byte[] fileBytes = System.IO.File.ReadAllBytes(iconPngPath);
            // LoadImage resizes the texture to the PNG's own dimensions.
            Texture2D res = new Texture2D(1, 1); //is overwritten anyway
            res.LoadImage(fileBytes);
            // Point filtering keeps the icon's pixels sharp when it is scaled by 1.5.
            res.filterMode = FilterMode.Point;
			 
            // Any previous "TinyAdIcon" is unloaded first, so loading the new texture under the
            // same name does not clash with an earlier ad's icon.
            Futile.atlasManager.ActuallyUnloadAtlasOrImage("TinyAdIcon");
            Futile.atlasManager.LoadAtlasFromTexture("TinyAdIcon", res);
            FSprite iconSprite = new FSprite("TinyAdIcon");
            iconSprite.scale = 1.5f * Futile.displayScaleInverse;
            dlg.AddChild(iconSprite);
            iconSprite.y = 40f;
        }
        dlg.SignalSelection += HandleCustomTinyAdDlg;
        TRDialogQueue.addDialog(dlg);

    }

    private static void HandleCustomTinyAdDlg(TRDialog dlg)
    {
        // Index 1 is the yes button, because the labels were joined as "no,yes".
        if (dlg.buttonIdx == 1)
        {
            TinyAdsPlugin.CustomAdClickthrough();
        }
    }






    public void initFlurry()
    {
    }

    /// <summary>
    /// Sets four music tracks and marks the game as started. It then runs returnGame, which
    /// processes arrivals and shows the welcome-back summary, opens the saved viewing train, and
    /// starts the music.
    /// </summary>
    public void startGame()
    {


        NBSoundManager._numTracks = 4;
        gameStarted = true;
        returnGame();
        TRTrainInfo viewingTrain = TRPlayer.trainInfo(playerData.viewingTrain);
        // If the saved train id does not resolve, the first train in TRPlayer.trains is shown
        // instead.
        if (viewingTrain == null)
        {
            Log("Viewing Train NOT FOUND");
            viewingTrain = TRPlayer.trains[0];
        }
        TRGame.viewTrain(viewingTrain);

        NBSoundManager.PlayMusicTrack();


    }



    /// <summary>
    /// Rebuilds all game state from a save block string. It removes the current page, closes all
    /// menus and the close button, and recreates cities, tracks and the player from blockData.
    /// viewTrain then builds a fresh page through GoToPage, the HUD is refreshed, and
    /// _nextTrainUpdateTime is reset so the next Update reprocesses arrivals for the loaded data.
    /// </summary>
    public void ReloadGameData(string blockData)
    {
        if (_currentPage != null)
        {
            _stage.RemoveChild(_currentPage);
        }
        menuContainer.dismissAllMenus();
        gameHud.hideClose();

        cities = new TRCities();
        tracks = new TRTracks();
        playerData = new TRPlayer(blockData);
        
        TRTrainInfo viewingTrain = TRPlayer.trainInfo(playerData.viewingTrain);
        if (viewingTrain == null)
        {
            Log("Viewing Train NOT FOUND");
            viewingTrain = TRPlayer.trains[0];
        }
        TRGame.viewTrain(viewingTrain);

        gameHud.refresh();
        _nextTrainUpdateTime = DateTime.Now;
       
    }

    /// <summary>
    /// Applies cloud save data unless syncing is blocked or a menu other than the shop is on top.
    /// Cloud data wins when its "x" value is at least the local one and the two blocks differ; in
    /// that case all tutorial steps are marked complete. For example, local x 1200 against cloud x
    /// 1200 with different content picks the cloud, while cloud x 900 bails.
    /// </summary>
    public void HandlePlayCloudChange(int key, string data)
    {
        Debug.Log("HandlePlayCloudChange");

        if (blockPlaySync || (menuContainer._menus.Count > 0 && menuContainer._menus.GetLastObject().GetType() != typeof(TRShopMenu)))
        {
            Debug.Log("BlockPlayCloudChange");
            return;
        }

        int localXP = 0;
        int cloudXP = 0;
        string localBlock = null;
        string cloudBlock = null;
        // Without a stored TRBLOCK, localXP stays 0, so any non-empty cloud block with a different
        // value wins.
        if (PlayerPrefs.HasKey("TRBLOCK"))
        {
            localBlock = TRPlayer.ToBlockStr();
            localXP = int.Parse(localBlock.GetBlock("x"));

        }
        if (data != null && data.Length > 0)
        {
            cloudBlock = data;
            cloudXP = int.Parse(cloudBlock.GetBlock("x"));
        }

        string newBlock = null;
        if (cloudXP >= localXP && cloudBlock != null && !cloudBlock.Equals(localBlock))
        {
            Debug.Log("TRPlayer choosing cloud data");

            newBlock = cloudBlock;

            TRTutorial.CompleteAll();
            TRTutorial.CompleteCurrent();
        }
        else
        {
            Log("BAIL");
            return;
        }

        // Before startGame, only playerData is replaced, and startGame builds the pages from it.
        // Once the game is running, the whole state is rebuilt.
        if (!gameStarted)
        {
            playerData = new TRPlayer(newBlock);
        }
        else
        {
            ReloadGameData(newBlock);
        }
    }

    public void HandlePlayCloudFailed(string msg)
    {
        Debug.Log("failed: " + msg);
    }

    /// <summary>
    /// Skipped entirely whenever the "iCloud_sync" key exists. The local block comes from the
    /// stored PlayerPrefs string rather than live state, and the cloud block comes from P31Prefs.
    /// The XP comparison works as in HandlePlayCloudChange, but tutorial steps are only
    /// auto-completed when the cloud XP exceeds 2500. For example, cloud 3000 against local 100
    /// loads the cloud data and skips the tutorial, while cloud 2000 against local 100 loads it and
    /// keeps the tutorial.
    /// </summary>
    public void HandleIcloudChange(List<object> keys)
    {
        if (PlayerPrefs.HasKey("iCloud_sync"))
        {
            return;
        }
        Log("HandleIcloudChange");
        int localXP = 0;
        int cloudXP = 0;
        string localBlock = null;
        string cloudBlock = null;
        if (PlayerPrefs.HasKey("TRBLOCK"))
        {
            localBlock = PlayerPrefs.GetString("TRBLOCK");
            localXP = int.Parse(localBlock.GetBlock("x"));

        }
        if (P31Prefs.hasKey("TRBLOCK"))
        {
            cloudBlock = P31Prefs.getString("TRBLOCK");
            cloudXP = int.Parse(cloudBlock.GetBlock("x"));
        }

        string newBlock = null;
        Log("localXP:" + localXP);
        Log("cloudXP:" + cloudXP);
        if (cloudXP >= localXP && cloudBlock != null && !cloudBlock.Equals(localBlock))
        {
            Log("TRPlayer choosing cloud data");

            newBlock = cloudBlock;

            if (cloudXP > 2500)
            {
                // have done about 10 trips
                Log("Completing Tutorial Steps");
                TRTutorial.CompleteAll();
                TRTutorial.CompleteCurrent();
            }
        }
        else
        {
            Log("BAIL");
            return;
        }

        if (!gameStarted)
        {
            playerData = new TRPlayer(newBlock);
        }
        else
        {
            ReloadGameData(newBlock);
        }

    }

    // BETA FOO
    public void EndBetaCheck()
    {
        Log("beta done");
        _betaStage.RemoveAllChildren();
        Futile.RemoveStage(_betaStage);
    }

    public TRPage CurrentPage()
    {
        return _currentPage;
    }

    /// <summary>
    /// Only the train, station and map page types produce a page; any other type leaves the current
    /// page in place. The new page goes in at index 0, beneath the menus and HUD, and its Start is
    /// called after it is added to the stage.
    /// </summary>
    public void GoToPage(TRPageType pageType, Dictionary<string, object> args)
    {
        TRPage newPage = null;
        if (pageType == TRPageType.TrainPage)
        {
            newPage = new TRTrainPage(args);
        }
        if (pageType == TRPageType.StationPage)
        {
            newPage = new TRStationPage(args);
        }
        if (pageType == TRPageType.MapPage)
        {
            newPage = new TRMapPage(args);
        }
        if (null != newPage)
        {
            _currentPageType = pageType;
            if (null != _currentPage)
            {
                _stage.RemoveChild(_currentPage);
            }
            _currentPage = newPage;
            _stage.AddChildAtIndex(_currentPage, 0);

            _currentPage.Start();

        }
    }

    /// <summary>
    /// A no-op, so every Log call in this class produces no output; only the Debug.Log calls print
    /// anything.
    /// </summary>
    public static void Log(object msg)
    {
        //Do nothing
    }

    /// <summary>
    /// Swaps in the page staged in _newPage after removing the old page from the stage.
    /// </summary>
    void transitionComplete()
    {
        Log("transCompl");
        _stage.RemoveChild(_currentPage);
        _currentPage = null;
        _currentPage = _newPage;
        _newPage = null;
    }

    /// <summary>
    /// Applies debug grants and unlocks by key. X adds the XP needed for the next level. T unlocks
    /// and shows every track and its cities. Backspace clears all P31Prefs.
    /// </summary>
    public void Cheat(KeyCode key)
    {
        //bux
        if (key == KeyCode.B)
        {
            TRPlayer.bux += 100;
        }
        else if (key == KeyCode.C)
        {
            TRPlayer.coins += 10000;
            NBSoundManager.PlaySound("crystal_pickup");
        }
        else if (key == KeyCode.X)
        {
            TRPlayer.xp += TRPlayer.xpToLevel(TRPlayer.level + 1);
        }
        else if (key == KeyCode.Z)
        {
            TRPlayer.TrainInfoWithId(instance.playerData.viewingTrain).breakTrain();
            NBSoundManager.PlaySound("broken");
        }
        else if (key == KeyCode.Backspace)
        {
            Log("DELETING PLAYER PREFS");
            P31Prefs.removeAll();
            P31Prefs.synchronize();
        }
        else if (key == KeyCode.T)
        {
            Log("UNLOCKING ALL TRACKS");
            foreach (TRTrack track in TRTracks.tracks)
            {
                track.unlockTrack();
                track.shouldShow = true;
                foreach (TRCity city in track.cities)
                {
                    city.unlockCity();
                    city.shouldShow = true;
                    city.Redraw();
                }
            }
        }
        else if (key == KeyCode.P)
        {
            Log("CRATES!");
            // Alternates crate kinds by total count. Totals of 0, 3, 6 and so on add kind -1, and
            // other totals add kind 1. UnlockPurchase uses -1 for the special-crate products and 1
            // for the plain crate products.
            if ((TRCrates.totalCrateCount() % 3) == 0)
            {
                TRCrates.addCrate(-1, 1);
            }
            else
            {
                TRCrates.addCrate(1, 1);
            }
        }
        else if (key == KeyCode.Slash)
        {
            Log("TIPS TIPS TIPS");
            foreach (TRTip tip in Enum.GetValues(typeof(TRTip)))
            {
                TRTips.ShowTip(tip, true);
            }
        }
    }

    /// <summary>
    /// Runs each frame in this order: the music track check, the beta page and current page
    /// updates, the scheduled train updates, the minute timer, back-key handling, and editor debug
    /// keys.
    /// </summary>
    void Update()
    {
        NBSoundManager.CheckTrackComplete();

        if (_betaPage != null)
        {
            _betaPage.Update();
        }

        if (null != _currentPage)
        {
            _currentPage.Update();
        }
        // Escape is handled twice per press: first through the current page's goBack, then by the
        // menu, dialog and quit logic further down.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // android back button
            _currentPage.goBack();
        }
        // Wall-clock time is used rather than Time.time, so arrivals that happened while the app
        // was suspended are caught on the next frame.
        if (DateTime.Now >= _nextTrainUpdateTime)
        {
            HandleTrainUpdates();
        }

        if (Time.time >= _minuteTimer)
        {
            _minuteTimer = Time.time + 60;
            HandleMinuteTimer();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Acts only when no tutorial is running. With no dialog open, if the close button is
            // visible and the top menu is not one of the five listed types, the main menu is
            // pushed; otherwise a close tap is simulated. If the close button is hidden, a quit
            // prompt appears. An open dialog receives the back press itself.
            if (TRDialogQueue.currentDialog() == null && TRTutorial._currentTutorial == null)
            {
                if (gameHud._closeButton.isVisible)
                {
                    if (menuContainer._menus.Count > 0 && menuContainer._menus.GetLastObject().GetType() != typeof(TRMainMenu) && menuContainer._menus.GetLastObject().GetType() != typeof(TRCityInfoMenu) && menuContainer._menus.GetLastObject().GetType() != typeof(TRTrainsList) && menuContainer._menus.GetLastObject().GetType() != typeof(TRTrainInfoMenu) && menuContainer._menus.GetLastObject().GetType() != typeof(TRJobsMapList))
                    {
                        Dictionary<string, object> mainMenuArgs = new Dictionary<string, object>();
                        TRGame.instance.menuContainer.addMenu(new TRMainMenu(mainMenuArgs), true);
                    }
                    else
                    {
                        gameHud._closeButton.simulateTap();
                    }
                }
                else
                {
                    TRDialog dlg = new TRDialog("Would you like to quit?", "Cancel,Quit", false, TRDlgEffect.None);
                    dlg.SignalSelection += HandleQuitDialog;
                    TRDialogQueue.addDialog(dlg);
                }
            }
            else if (TRDialogQueue.currentDialog() != null && TRTutorial._currentTutorial == null)
            {
                TRDialogQueue.currentDialog().HandleBackBtn();
            }
        }

        // Debug commands work only in the macOS editor with Shift held. The else-if chain runs at
        // most one command per frame, and S saves a screenshot named by pixel size and Unix
        // timestamp.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {

                if (Input.GetKeyDown(KeyCode.B))
                {
                    Cheat(KeyCode.B);
                }
                else if (Input.GetKeyDown(KeyCode.C))
                {
                    Cheat(KeyCode.C);
                }
                else if (Input.GetKeyDown(KeyCode.Z))
                {
                    Cheat(KeyCode.Z);
                }
                else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
                {
                    Cheat(KeyCode.Backspace);
                }
                else if (Input.GetKeyDown(KeyCode.T))
                {
                    Cheat(KeyCode.T);
                }
                else if (Input.GetKeyDown(KeyCode.X))
                {
                    Cheat(KeyCode.X);
                }
                else if (Input.GetKeyDown(KeyCode.P))
                {
                    Cheat(KeyCode.P);
                }
                else if (Input.GetKeyDown(KeyCode.Slash))
                {
                    Cheat(KeyCode.Slash);
                }
                else if (Input.GetKeyDown(KeyCode.S))
                {
                    Application.CaptureScreenshot("screenshots/" + Futile.screen.pixelWidth + "x" + Futile.screen.pixelHeight + "_" + NBUtils.ToUnixTimestamp(DateTime.Now) + ".png");

                }
            }

        }
    }

    private void HandleQuitDialog(TRDialog dlg)
    {
        // Index 1 is "Quit". leaveGame runs before quitting so the save, the notifications and the
        // PlayerPrefs baseline are written first.
        if (dlg.buttonIdx == 1)
        {
            Log("QUITTING");
            leaveGame();
            Application.Quit();
        }
    }
   
    /// <summary>
    /// Saves the game, then schedules at most two notifications from trains whose trip is
    /// incomplete and ends in the future, sorted by end time. The earliest gets a notification
    /// naming its train and destination, and the last, when there are two or more, gets an "all
    /// arrived" notification. For example, trips ending in 5, 20 and 60 minutes give notifications
    /// at 5 and 60. Finally it stores a timestamp and the coin, bux and crate totals that
    /// returnGame compares against.
    /// </summary>
    private void leaveGame()
    {
        Debug.Log("Leave");
        if (instance != null)
        {
            TRPlayer.saveGame();
        }

        IOrderedEnumerable<TRTrainInfo> sortedTrains = TRPlayer.trains.OrderBy(element => element.trip.endTime);

        List<TRTrainInfo> localNotifyTrains = new List<TRTrainInfo>();

        int i = 0;
        for (; i < sortedTrains.Count(); i++)
        {
            TRTrainInfo currentTrain = sortedTrains.ElementAt(i);
            // Refreshes the trip's complete flag before it is tested.
            currentTrain.trip.checkComplete();
            if (currentTrain.trip.complete == false)
            {
                if (currentTrain.trip.endTime.CompareTo(DateTime.Now) > 0)
                {
                    localNotifyTrains.Add(currentTrain);
                }
            }
        }

        NBNotificationManager.CancelAllNotifications();
        // Notifications are on unless "Android_Notifs" is stored as a value other than 1. Earlier
        // notifications are cancelled either way.
        if (PlayerPrefs.GetInt("Android_Notifs", 1) == 1)
        {
            for (i = 0; i < localNotifyTrains.Count; i++)
            {
                TRTrainInfo currentTrain = localNotifyTrains[i];
                if (i == 0 || (i == (localNotifyTrains.Count - 1) && localNotifyTrains.Count > 1))
                {
                    // The trip's end time is local time, so the remaining interval is added to
                    // UtcNow to get the UTC schedule time.
                    TimeSpan arriveIn = currentTrain.trip.endTime.Subtract(DateTime.Now);
                    DateTime arriveUtc = DateTime.UtcNow.Add(arriveIn);
                    if (i == 0)
                    {
                        NBNotificationManager.ScheduleNotification(arriveUtc, "Pocket Trains", currentTrain.name.ToUpper() + " arrived in " + TRCities.cityWithID(currentTrain.trip.endCityID).name, "View Train", -1);
                    }
                    else
                    {
                        NBNotificationManager.ScheduleNotification(arriveUtc, "Pocket Trains", "All your trains have arrived!", "View Trains", -1);
                    }
                }

            }
        }

        DateTime epoch = new DateTime(2013, 1, 1);
        // Seconds since a fixed reference date, stored as a float. returnGame compares this value
        // with the current time to detect a clock that has gone backwards.
        float s = (float)DateTime.UtcNow.Subtract(epoch).TotalSeconds;
        Log("secs since 2013:" + s);
        PlayerPrefs.SetFloat("time", s);

        PlayerPrefs.SetInt("prevcoins", TRPlayer.coins);
        PlayerPrefs.SetInt("prevbux", TRPlayer.bux);
        PlayerPrefs.SetInt("prevcrates", TRCrates.totalCrateCount());
    }

    /// <summary>
    /// Both OnApplicationPause and OnApplicationFocus call this method, so a resume that raises
    /// both within one second runs it only once. It processes arrivals and reports what was earned
    /// since leaveGame. It resets the trains if the clock moved backwards, and it asks TRGiftClient
    /// to check for gifts.
    /// </summary>
    private void returnGame()
    {
        Log("Time.time:" + Time.time);
        Log("lastReturn:" + lastReturn);
        Log("TTT time since last return: " + (Time.time - lastReturn));
        if (Time.time > 0 && (Time.time - lastReturn < 1))
        {
           
            return;
        }
        lastReturn = Time.time;
        Debug.Log("---returnGame()");

        lastSave = Time.time;
        // Each default is the current value, so with no stored baseline every difference is 0 and
        // no welcome dialog appears.
        int prevcoins = PlayerPrefs.GetInt("prevcoins", TRPlayer.coins);
        int prevbux = PlayerPrefs.GetInt("prevbux", TRPlayer.bux);
        int prevcrates = PlayerPrefs.GetInt("prevcrates", TRCrates.totalCrateCount());
        bool hadTrainBroke = false;
        NBNotificationManager.CancelAllNotifications();
        HandleTrainUpdates();
        int coinDiff = TRPlayer.coins - prevcoins;
        int buxDiff = TRPlayer.bux - prevbux;
        int crateDiff = TRCrates.totalCrateCount() - prevcrates;
        // The sum decides whether the dialog is shown, but only positive items are listed. For
        // example, coins +500, bux -3 and crates 0 sum to 497, so the text lists only "500 coins".
        if ((coinDiff + buxDiff + crateDiff) > 0)
        {
            string theText = "Welcome back! While you were gone your railroads earned:\n";
            if (coinDiff > 0)
            {
                theText += coinDiff.ToString("n0") + " coins\n";
            }
            if (buxDiff > 0)
            {
                theText += buxDiff.ToString("n0") + " bux\n";
            }
            if (crateDiff > 0)
            {
                theText += crateDiff.ToString("n0") + " crates";
            }
            TRDialog welcomeDlg = new TRDialog(theText, "continue", false, TRDlgEffect.MakeItRain);
            // The dialog is built either way but is queued only when no tutorial is running.
            if (TRTutorial._currentTutorial == null)
            {
                TRDialogQueue.addDialog(welcomeDlg);
            }
        }
        // Resets the baseline so the next return measures only later earnings.
        PlayerPrefs.SetInt("prevcoins", TRPlayer.coins);
        PlayerPrefs.SetInt("prevbux", TRPlayer.bux);
        PlayerPrefs.SetInt("prevcrates", TRCrates.totalCrateCount());
        if (PlayerPrefs.HasKey("time"))
        {
            float secs = PlayerPrefs.GetFloat("time");
            DateTime epoch = new DateTime(2013, 1, 1);
            float s = (float)DateTime.UtcNow.Subtract(epoch).TotalSeconds;

            Log("left:" + secs);
            Log("now:" + s);
            // A stored leave time later than now means the clock was set back. Every train's
            // lastArrive is set to now and its fuel to 0, and a breakdown dialog is queued.
            if (secs > s)
            {
                TRDialogQueue.addDialog(new TRDialog("Space Time Distortion Detected! Re-calibrating trains...", "continue", false, TRDlgEffect.Breakdown));

                foreach (TRTrainInfo ti in TRPlayer.trains)
                {
                    ti.lastArrive = DateTime.Now;
                    ti.fuel = 0;
                }
                hadTrainBroke = true;
            }
        }

        TRGiftClient gc = (TRGiftClient)Futile.instance.gameObject.GetComponent(typeof(TRGiftClient));
        gc.checkForGiftIfNeeded();

        if (Social.localUser.authenticated && menuContainer._menus.Count > 0 && menuContainer._menus.GetLastObject().GetType() != typeof(TRShopMenu) && !blockPlaySync)
        {
            return;
        }

    }

    void OnApplicationPause(bool pause)
    {
        // Both lifecycle callbacks return early until Start has set instance and Futile exists.
        if (instance == null || Futile.instance == null)
        {
            return;
        }
        if (pause)
        {
            leaveGame();
        }
        else
        {
            returnGame();
        }

    }
    void OnApplicationFocus(bool focus)
    {
        if (instance == null || Futile.instance == null)
        {
            return;
        }
        if (focus)
        {
            returnGame();
        }
        else
        {
            leaveGame();
        }
    }

    /// <summary>
    /// Opens the map focused on the train being viewed. Index 1 places the map above the page at
    /// index 0, and the HUD close button is shown.
    /// </summary>
    public void showMap(Dictionary<string, object> args = null)
    {
        if (args == null)
        {
            args = new Dictionary<string, object>();
        }
        args["focusTrain"] = TRPlayer.TrainInfoWithId(instance.playerData.viewingTrain);
        _mapPage = new TRMapPage(args);
        _stage.AddChildAtIndex(_mapPage, 1);

        instance.gameHud.showClose();
    }
    public bool isMapShowing()
    {
        return !(null == _mapPage);
    }

    /// <summary>
    /// Also detaches this method from the HUD's SignalClose. The optional button parameter lets it
    /// serve as that signal's handler.
    /// </summary>
    public void hideMap(TRButton btn = null)
    {
        if (null != _mapPage)
        {
            gameHud.SignalClose -= hideMap;
            _stage.RemoveChild(_mapPage);
            _mapPage = null;
        }
    }



    static public void viewTrain(int trainIdx)
    {

        viewTrain(TRPlayer.TrainInfoWithId(trainIdx));

    }

    /// <summary>
    /// Records the train as the one being viewed and opens a page for it. A complete trip opens the
    /// station page and stops the rolling sound. A trip in progress opens the train page and starts
    /// the "trainroll" loop at speed 1 + trainSpeed. The speed is set only when the loop starts, so
    /// moving between trains that are both in motion keeps the earlier speed.
    /// </summary>
    static public void viewTrain(TRTrainInfo trainInfo, bool fade = false)
    {
        instance.playerData.viewingTrain = trainInfo.trainID;
        Dictionary<string, object> args = new Dictionary<string, object>();

        args["trainInfo"] = trainInfo;
        if (fade)
        {
            args["fadeIn"] = true;
            args["fadeInDuration"] = 0.5f;
        }
        trainInfo.trip.checkComplete();
        if (trainInfo.trip.complete)
        {
            if (NBSoundManager.IsPlayingLoop())
            {
                NBSoundManager.StopLoop();
            }
            instance.GoToPage(TRPageType.StationPage, args);
        }
        else
        {
            if (!NBSoundManager.IsPlayingLoop())
            {
                NBSoundManager.PlayLoop("trainroll", 0.3f);
                NBSoundManager.SetLoopSpeed(1 + trainInfo.trainSpeed);
            }
            instance.GoToPage(TRPageType.TrainPage, args);
        }
    }

    /// <summary>
    /// Unsubscribes itself first so the handler runs once per dialog. Button 0 opens the bank menu.
    /// </summary>
    static public void getCoins(TRDialog dlg)
    {
        dlg.SignalSelection -= getCoins;
        if (dlg.buttonIdx == 0)
        {
            Log("get coins");
            Dictionary<string, object> args = new Dictionary<string, object>();
            TRBankMenu menu = new TRBankMenu(args);
            instance.menuContainer.addMenu(menu);
        }
    }

    /// <summary>
    /// Same pattern as getCoins: button 0 opens the shop menu.
    /// </summary>
    static public void getBux(TRDialog dlg)
    {
        dlg.SignalSelection -= getBux;
        if (dlg.buttonIdx == 0)
        {
            Log("get bux");
            Dictionary<string, object> args = new Dictionary<string, object>();
            TRShopMenu shop = new TRShopMenu(args);
            instance.menuContainer.addMenu(shop);
        }
    }

    /// <summary>
    /// Cost is ceil(trainCount^1.5 × 1000). For example, 4 trains give 8 × 1000 = 8000, and 2
    /// trains give 2828.43 rounded up to 2829.
    /// </summary>
    static public int newRRCost()
    {
        return Mathf.CeilToInt(Mathf.Pow(instance.playerData._trains.Count, 1.5f) * 1000);
    }

    /// <summary>
    /// First pushes the next run a day ahead, then pulls it back to the earliest future trip end,
    /// so Update calls again at the next arrival or after a day. Each leg still needing offload
    /// triggers trainArrive for its end city and is then flagged so it is not offloaded twice. The
    /// autosave check runs only when this method does.
    /// </summary>
    public void HandleTrainUpdates()
    {
        Log("HandleTrainUpdates: " + _nextTrainUpdateTime.ToString());
        _nextTrainUpdateTime = _nextTrainUpdateTime.AddDays(1);
        arrivedTrains = 0;

        foreach (TRTrainInfo train in TRPlayer.trains)
        {
            train.trip.checkComplete();
            if (train.trip.complete)
            {
                arrivedTrains++;
            }
            if (!train.trip.offloadComplete)
            {
                List<TRTripLeg> legs = train.trip.legsNeedOffload();
                foreach (TRTripLeg tl in legs)
                {
                    train.trainArrive(tl.endCityID);
                    tl.legOffload = true;
                }
            }
            if (train.trip.endTime > DateTime.Now)
            {
                if (train.trip.endTime < _nextTrainUpdateTime)
                {

                    _nextTrainUpdateTime = train.trip.endTime;

                }
            }
        }
        GC.Collect();

        // ckeck for autosave
        Log("Time since last save:" + (Time.time - lastSave));
        if (Time.time - lastSave > 180)
        {
            Log("AUTOSAVING GAME...");
            lastSave = Time.time;
            TRPlayer.saveGame();
        }

    }

    public void HandleMinuteTimer()
    {
    }

    /// <summary>
    /// Grants the item for a product id after stripping the "play." prefix. Unrecognised ids grant
    /// no item but still add 1 XP, save, and show the thank-you dialog.
    /// </summary>
    void UnlockPurchase(string prodId)
    {
        prodId = prodId.Replace("play.", string.Empty);
        Debug.Log(prodId);

        if (prodId == "bux1")
        {
            TRPlayer.bux += 100;
            NBSoundManager.PlaySound("bux");

        }
        else if (prodId == "bux2")
        {
            TRPlayer.bux += 600;
            NBSoundManager.PlaySound("bux");
        }
        else if (prodId == "bux3")
        {
            TRPlayer.bux += 2000;
            NBSoundManager.PlaySound("bux");
        }
        else if (prodId == "crate1")
        {
            TRCrates.addCrate(1, 10);
        }
        else if (prodId == "crate2")
        {
            TRCrates.addCrate(1, 25);
        }
        else if (prodId == "crate3")
        {
            TRCrates.addCrate(1, 75);
        }
        else if (prodId == "specialcrate1")
        {
            TRCrates.addCrate(-1, 10);
        }
        else if (prodId == "specialcrate2")
        {
            TRCrates.addCrate(-1, 25);
        }
        else if (prodId == "specialcrate3")
        {
            TRCrates.addCrate(-1, 50);
        }
        

        TRPlayer.xp += 1;
        TRPlayer.saveGame();
        TRDialogQueue.addDialog(new TRDialog("VelreBex thanks you for your support!", "Continue", false, TRDlgEffect.Confetti));
    }

    /* iap and video stuff */

    public bool CheckIAPProductsLoaded()
    {
        return Unibiller.Initialised;
    }
    public string PriceStringForProduct(string prodId)
    {
        PurchasableItem k = Unibiller.GetPurchasableItemById(prodId);

        // Returns "buy" for an unknown product. USD prices show as "$" plus two decimals, such as
        // "$0.99", and other currencies as the amount followed by the ISO code, such as "0.99
        // EUR".
        string str = k == null
                                ? "buy"
                                : k.isoCurrencySymbol.ToUpper() == "USD"
                                  ? "$" + k.priceInLocalCurrency.ToString("n2")
                                  : k.priceInLocalCurrency.ToString("n2") + " " + k.isoCurrencySymbol;

        return str;
    }

    public void BeginPurchase(string prodId)
    {

        Debug.Log("BeginPurchase: " + prodId);
        TRDialog dialog = new TRDialog("contacting server...");
        // The purchase starts only once the "contacting server..." dialog is displayed, so the
        // removeCurrentDialog calls in the purchase callbacks close that dialog.
        dialog.SignalDisplay += _ =>
        {
            Unibiller.initiatePurchase(prodId);
        };
        TRDialogQueue.addDialog(dialog);

    }

    void onInitialised(UnibillState result)
    {
        Debug.Log("Unibill.onInitialised: " + result);

    }
    void onPurchaseCancelled(PurchasableItem item)
    {
        TRDialogQueue.removeCurrentDialog();
        TRDialogQueue.Dlg("Purchase cancelled.");
    }
    void onPurchaseComplete(PurchasableItem item)
    {
        TRDialogQueue.removeCurrentDialog();
        UnlockPurchase(item.Id);
    }
    void onPurchaseFailed(Unibill.PurchaseFailedEvent failEvent)
    {
        TRDialogQueue.removeCurrentDialog();
        // A failure caused by cancellation is reported as a cancellation; every other reason gets
        // the generic failure text.
        TRDialogQueue.Dlg(failEvent.Reason == Unibill.PurchaseFailureReason.PurchaseCancelled
                          ? "Purchase cancelled."
                          : "Purchase failed :(");
    }
    void onPurchaseRefunded(PurchasableItem item)
    {
        TRDialogQueue.Dlg("Purchase refunded.");
    }
    void onTransactionsRestored(bool success) { }

    /// <summary>
    /// Picks credentials by platform, leaving empty strings on any other platform. It starts the
    /// SDK only outside the editor, but registers the callbacks everywhere, then requests the first
    /// rewarded video.
    /// </summary>
    public void FyberInit()
    {

        if (triedFyberInit)
        {
            return;
        }
        triedFyberInit = true;

        string appId = string.Empty;
        string securityToken = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            appId = "YOUR_IOS_FYBER_APP_ID";
            securityToken = "YOUR_IOS_FYBER_SECURITY_TOKEN";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            appId = "YOUR_ANDROID_FYBER_APP_ID";
            securityToken = "YOUR_ANDROID_FYBER_SECURITY_TOKEN";
        }

        if (!Application.isEditor)
        {

            FyberPlugin.FyberLogger.EnableLogging(true);
            FyberPlugin.Settings settings = FyberPlugin.Fyber
                 .With(appId)
                 .WithSecurityToken(securityToken)
                 .Start();
        }

        // Invoked when a new offer becomes available
        FyberPlugin.FyberCallback.AdAvailable += OnFyberAdAvailable;
        // Invoked when no offer is available
        FyberPlugin.FyberCallback.AdNotAvailable += OnFyberAdNotAvailable;
        // Invoked when requesting new offers in any ad format fails
        FyberPlugin.FyberCallback.RequestFail += OnFyberRequestFail;
        // Invoked when the user closes an ad
        FyberPlugin.FyberCallback.AdFinished += HandleVideoWatched;

        FyberPlugin.RewardedVideoRequester.Create()
            .NotifyUserOnCompletion(false)
                .Request();

    }

    void OnFyberAdAvailable(FyberPlugin.Ad ad)
    {
        Debug.Log("OnFyberAdAvailable!");
        // Only rewarded-video offers are kept; offers in any other format are ignored.
        switch (ad.AdFormat)
        {
            case FyberPlugin.AdFormat.REWARDED_VIDEO:
                videoAd = ad;
                break;
        }
    }
	
	void OnFyberAdNotAvailable(FyberPlugin.AdFormat adFormat) {
		Debug.Log("OnFyberAdNotAvailable!");
       
        switch (adFormat)
        {
            case FyberPlugin.AdFormat.REWARDED_VIDEO:
                break;
        }
        // videoAd is cleared whichever format is reported as unavailable.
        videoAd = null;

    }

	
	void OnFyberRequestFail(FyberPlugin.RequestError error) {
       
        videoAd = null;
		Debug.Log("OnFyberRequestFail: " + error.Description);
	}

	/// <summary>
	/// Restores the mute flags from the player's settings and shows a "no videos" message.
	/// </summary>
	private void DoVideoError() {
		TRDialogQueue.removeDialog(_videoLoadingDlg);
		
		NBSoundManager.isMusicMuted = !TRPlayer.musicEnabled;
		NBSoundManager.isSFXMuted = !TRPlayer.soundEnabled;
		TRDialogQueue.addDialog(new TRDialog("Sorry no videos available, try again later!", "Continue", false, TRDlgEffect.None));
	}
    public void HandleVungleDlg(TRDialog dlg)
    {
        // Button 1 plays the ad: music stops, the game is saved, and the screen is kept awake
        // during playback. Declining sets the timestamp ten minutes ahead: 10 × 10,000,000 ticks
        // per second × 60 = 6,000,000,000 ticks, or 600 seconds.
        if (dlg.buttonIdx == 1)
        {
            if (videoAd != null)
            {
                NBSoundManager.StopMusic();
                TRPlayer.saveGame();
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                WatchingVideo = true;
                videoAd.Start();
            }
            else
            {
                DoVideoError();
            }
        }
        else
        {
            // wait 10 more minutes
            _lastVideoCompleteTime = DateTime.UtcNow.Ticks + (10L * 10000000 * 60);
        }
    }

    /// <summary>
    /// Undoes the setup done in HandleVungleDlg and records the finish time. A reward dialog is
    /// queued only for a rewarded video whose message is "CLOSE_FINISHED"; any other outcome grants
    /// nothing and requests no new ad.
    /// </summary>
    public void HandleVideoWatched(FyberPlugin.AdResult completed) {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
		WatchingVideo = false;
        _lastVideoCompleteTime = DateTime.UtcNow.Ticks;
        if (!NBSoundManager.isMusicMuted)
        {
            NBSoundManager.PlayMusic();
        }
		
        Debug.Log("HandleVideoWatched: " + completed);
        Debug.Log("message: " + completed.Message);
        Debug.Log("status: " + completed.Status);
        if (completed.AdFormat == FyberPlugin.AdFormat.REWARDED_VIDEO && completed.Message == "CLOSE_FINISHED")
        {
            TRDialog dlg = new TRDialog("\n\nThanks for watching, here are " + _videoBuxReward + " free bux!", "continue", false, TRDlgEffect.None);
            dlg.SignalSelection += HandleRewardDlg;
            TRDialogQueue.addDialog(dlg);
        }
    }

    /// <summary>
    /// Any button on the reward dialog grants the bux. It then clears the spent offer and requests
    /// the next rewarded video.
    /// </summary>
    private void HandleRewardDlg(TRDialog dlg)
    {
        NBSoundManager.PlaySound("bux");
        TRPlayer.bux += _videoBuxReward;

        videoAd = null;
        FyberPlugin.RewardedVideoRequester.Create()
            .NotifyUserOnCompletion(false)
                .Request();
    }
}

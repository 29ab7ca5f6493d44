/*
 * Keeps one persistent game bootstrapper alive and drives global per-frame work. Awake removes
 * duplicates, builds a scene created from code and moves itself there, parents the other managers
 * under it, and fills default PlayerPrefs. It then asks StoryManager to load either the menu level
 * or the scene it started in. Each frame, Update runs UpdateMaster, which measures real frame
 * time, pushes volume settings to the mixer, routes menu and cancel input, handles debug keys and
 * cheats, and recomputes the engine time scale from timeScale, masterTimeScale and timeFreeze.
 * Static fields cache the player, camera, dialog and cutscene references that the static pause
 * checks read. These references must be filled by Awake and UpdatePlayerLinks before those checks
 * are used.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using System;
using System.IO;
using DG.Tweening;
using OilPaint;
using Pathfinding;
using UnityStandardAssets.ImageEffects;

public class MasterManager : MonoBehaviour
{

    /// <summary>
    /// Cached instance returned by Get. It is filled lazily on the first Get call and looked up
    /// again whenever Unity reports the cached object as null or destroyed.
    /// </summary>
    static MasterManager masterManager = null;
    public GUISkin skin;

    public Texture2D cursor;

    public bool showDevNotif = true;
    public bool showMainMenu = false;
    [HideInInspector]
    public bool usingGamepad = false;
    public static float fontFactor = 0.001015625f;
    [HideInInspector]
    public static Player input;
    public bool backgroundZoneLoad = true;
    public UnityEngine.Audio.AudioMixer masterMixer;
    public float masterVolume = 0.1f;
    [HideInInspector]
    public bool showMap = false;
    [HideInInspector]
    public float currentMusicVolume = 0f;
    [HideInInspector]
    public bool hideGameHUD = false;
    public static string firstLevel = "thiefGuild";
    /// <summary>
    /// Scene names passed to StoryManager.LoadLevel: menuLevel from Awake when showMainMenu is set,
    /// gameOverLevel at the end of GameMenuCoroutine.
    /// </summary>
    public static string menuLevel = "zephyrIsland";
    public static string gameOverLevel = "gameOver";

    public GameObject logo;
    public Camera logoInGameMenuCamera;
    public Camera logoMainMenuCamera;
    public Material blackWaterMaterial;

    public bool demoRelease = true;
    public bool respawnPlayer = true;

    public bool allowCheats = false;

    public static bool showHitbox = false;

    /// <summary>
    /// Starts as a default Scene struct, which is not valid, so the first GetMasterScene call
    /// creates the real scene.
    /// </summary>
    static Scene masterScene;

    static GameObject masterSceneDynamic; // we cannot delete masterScene, so we use a game object that we can add and delete

    /// <summary>
    /// Creates the scene and its "dynamic" holder object together, only when the cached scene is
    /// not valid. Later calls return the same scene. If that scene ever becomes invalid, a new
    /// scene and a new holder object are made.
    /// </summary>
    static public Scene GetMasterScene()
    {
        if (!masterScene.IsValid())
        {
            masterScene = SceneManager.CreateScene("masterScene");
            masterSceneDynamic = new GameObject("dynamic");
            SceneManager.MoveGameObjectToScene(masterSceneDynamic, masterScene);
            Debug.Log("Create master Scene");
        }
        return masterScene;
    }

    /// <summary>
    /// Relies on Unity's overloaded truth test, so a destroyed holder counts as missing. In that
    /// case GetMasterScene is consulted, and it creates a new holder only together with a new
    /// scene.
    /// </summary>
    static public GameObject GetMasterSceneDynamic()
    {
        if (masterSceneDynamic)
        {
            return masterSceneDynamic;
        }
        GetMasterScene();
        return masterSceneDynamic;
    }

    /// <summary>
    /// The engine time scale is always the product of these two. timeScale is set by gameplay
    /// through SetTimeScale. masterTimeScale is changed only by the O and L cheat keys.
    /// </summary>
    static float masterTimeScale   = 1;
    static float timeScale         = 1;

    // time freeze is not time scale because we still want to compute time
    public static float timeFreeze = 0.0f; // this is the real time left to freez game

    /// <summary>
    /// Stores the gameplay scale and applies it at once, without waiting for the next UpdateMaster.
    /// For example, timeScale 0.5 with masterTimeScale 2 gives Time.timeScale 1.
    /// </summary>
    public static void SetTimeScale(float t)
    {
        timeScale = t;
        SetEngineTimeScale(timeScale * masterTimeScale);
    }

    public static float GetTimeScale()
    {
        return timeScale;
    }

    /// <summary>
    /// Only stores the freeze time. The freeze takes effect the next time SetEngineTimeScale runs,
    /// which happens from UpdateMaster or SetTimeScale.
    /// </summary>
    public static void SetTimeFreeze(float f)
    {
        timeFreeze = f;
    }

    /// <summary>
    /// While timeFreeze is positive, the engine is held at 0 and the freeze counts down in unscaled
    /// time multiplied by masterTimeScale. At 60 fps with master scale 1, a freeze of 0.1 lasts
    /// about 6 frames. Each call subtracts time, so calling SetTimeScale during a freeze also
    /// shortens it. fixedDeltaTime is left untouched while frozen.
    /// </summary>
    static void SetEngineTimeScale(float f)
    {
        if (timeFreeze <= 0.0f)
        {
            Time.timeScale           = f;
            // Scales the physics step with game time so physics keeps about 50 steps per real
            // second. At timeScale 0.5, fixedDeltaTime is 0.01, which is 100 steps per game
            // second, or 50 per real second.
            Time.fixedDeltaTime      = 0.02f * Time.timeScale;
        }
        else
        {
            Time.timeScale            = 0.0f;
            timeFreeze               -= Time.unscaledDeltaTime * masterTimeScale;
        }
        
        
    }

    /// <summary>
    /// Frame timing is measured from realtimeSinceStartup, so it ignores time scale and freezes.
    /// highestDeltaTime keeps the worst frame seen until F7 resets it.
    /// </summary>
    private float lastDeltaTime = 0;
    private float lastUpdateTime;
    private float highestDeltaTime = 0;

    private AsyncOperation async;

    public Localization globalLocalization;

    IEnumerator DelayedMainMenu()
    {

        yield return new WaitForSeconds(0.05f);
    }

    /// <summary>
    /// True only in Play state with the Gameplay in-game state and no cutscene playing. It reads
    /// the static cutSceneManager, which Awake assigns.
    /// </summary>
    public static bool CanDangersBeActive()
    {
        return 
            GameManager.GetGameState() == GameManager.GameState.Play          && 
            GameManager.GetInGameState() == GameManager.InGameState.Gameplay  && 
            !cutSceneManager.IsPlaying();
    }

	void Awake()
    {

        // The tag search also finds this object, so a count above 1 means another MasterManager
        // already exists. The early return skips all setup for the copy being destroyed.
        if (GameObject.FindGameObjectsWithTag("MasterManager").Length > 1)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        Application.targetFrameRate = 60;

        // Read before the active scene switches, because the non-menu branch below reloads this
        // scene by name.
        Scene previousScene = SceneManager.GetActiveScene();

        GetMasterScene();
        SceneManager.SetActiveScene(masterScene);
        SceneManager.MoveGameObjectToScene(gameObject, masterScene);

        // The Rewired manager must exist before ReInput.players.GetPlayer(0) is called. Parenting
        // it here places it in the master scene with this object.
        GameObject rewiredInputManager = Utils.Instantiate("Prefabs/Utils/Managers/Rewired Input Manager");
        rewiredInputManager.transform.parent = this.transform;

        input = ReInput.players.GetPlayer(0);

        globalLocalization = new Localization();
        // The `as` cast yields null if the resource is missing or not a TextAsset, and reading
        // .text would then throw.
        globalLocalization.LoadFromString((Resources.Load("Texts/globalLocalization") as TextAsset).text);

        DOTween.Init();

        // Parenting each manager's transform under this object moves it into the master scene
        // alongside it.
        DayManager.Get().transform.parent               = this.transform;
        ControlManager.Get().transform.parent           = this.transform;

        SaveLoadManager.Get().transform.parent          = this.transform;
        UIManager.Get().transform.parent                = this.transform;

        UIManager.Get().gameObject.SetActive(true);
        StoryManager.Get().transform.parent             = this.transform;
        GameManager.Get().transform.parent              = this.transform;
        LevelManager.Get().transform.parent             = this.transform;
        NotificationManager.Get().transform.parent    = this.transform;
        PathFindingManager.Get().transform.parent       = this.transform;
        MusicManager.Get().transform.parent             = this.transform;

        // The static dialogPlayer and cutSceneManager come from components on this same object.
        // The static pause checks depend on them, so both components must be on the prefab.
        dialogPlayer = GetComponent<DialogPlayer>();
        dialogPlayer.Init();
        cutSceneManager = GetComponent<CutSceneManager>();

        // Seeds the timer so the first UpdateMaster measures its delta from Awake rather than from
        // zero.
        lastUpdateTime = Time.realtimeSinceStartup;

        // Defaults are written only when a key is missing, so saved settings survive restarts. The
        // two volume values are passed unchanged to masterMixer.SetFloat each frame. -80 is the
        // value the F9 and F10 toggles treat as muted.
        if (!PlayerPrefs.HasKey("MasterMusicVolume"))
        {
            PlayerPrefs.SetFloat("MasterMusicVolume", -5f);
        }
        if (!PlayerPrefs.HasKey("MasterSoundVolume"))
        {
            PlayerPrefs.SetFloat("MasterSoundVolume", 0f);
        }
        if (!PlayerPrefs.HasKey("Language"))
        {
            PlayerPrefs.SetInt("Language", 1);
        }
        if (!PlayerPrefs.HasKey("CameraSensitivity"))
        {
            PlayerPrefs.SetFloat("CameraSensitivity", 1f);
        }
        if (!PlayerPrefs.HasKey("vegetationLevel"))
        {
            PlayerPrefs.SetInt("vegetationLevel", 2);
        }
        PlayerPrefs.Save();

        // Overrides whatever masterVolume was set in the inspector.
        masterVolume = 1;

        Application.backgroundLoadingPriority = ThreadPriority.Low;

        // needed for compatibility with acces directly from play app
        if (!Camera.main)
        {
            // Camera.main finds only an enabled camera tagged MainCamera. Without one, a camera
            // prefab is spawned so that UpdatePlayerLinks below has a camera to find.
            Instantiate(Resources.Load("Prefabs/Utils/mainCamera") as GameObject);
        }

        // The menu path loads menuLevel and runs SetMainMenu once it is loaded. The other path
        // resets player data and then reloads the scene that was active when Awake began.
        if (showMainMenu) 
        {
            StoryManager.Get().LoadLevel(menuLevel, SetMainMenu, false, false, Color.black, 0.01f);
        }
        else
        {
            StoryManager.Get().InitPlayerData();
            StoryManager.Get().LoadLevel(previousScene.name,null,true, true, Color.black, 0.01f);
        }
        hideGameHUD = true;

        
        // Looks up the Player and MainCamera objects that already exist at this point. It looks
        // again later only when the cached references are null.
        UpdatePlayerLinks();

        InitFlowerPrices();

    }

    /// <summary>
    /// Load callback for the menu level. It needs playerControl and mainCamera to be set already,
    /// because the player and camera are moved to the named title frames after the state and UI
    /// switch to the menu.
    /// </summary>
    public void SetMainMenu()
    {
        Debug.Log("Main Menu Set");
        GameManager.SetMenuGameState();
        UIManager.Get().MainMenu();
        StoryManager.Get().InitPlayerData();
        playerControl.SetPosition("frame_playerTitle");
        Utils.MoveAtCameraFrame(mainCamera, "camera_title");
        MusicManager.Get().AddMusic("null", 5);
    }

    public void SetGameOverMenu()
    {
        // Setting Loading first makes UpdateMaster return early during the slowdown. Debug keys,
        // menu input and UpdateMaster's own time-scale update are skipped. The coroutine's
        // SetTimeScale calls still reach the engine.
        GameManager.SetLoadingGameState();
        Debug.Log("Call to master set game over menu");
        StartCoroutine(GameMenuCoroutine());
    }

    /// <summary>
    /// Load callback for gameOverLevel. Saturation is restored to 1 before the color correction is
    /// disabled, because the coroutine faded it to 0.
    /// </summary>
    public void SetGameOverMenuPostAction()
    {
        Debug.Log("Main Menu Set");
        GameManager.SetMenuGameState();
        UIManager.Get().GameOverMenu();
        StoryManager.Get().InitPlayerData();
        Utils.MoveAtFrame(mainCamera, "camera_gameOver");
        ColorCorrectionCurves cc = mainCamera.GetComponent<ColorCorrectionCurves>();
        cc.saturation = 1f;
        cc.enabled = false;
        MusicManager.Get().AddMusic("null", 5);
    }

    /// <summary>
    /// Timeline in real seconds: from 0 to 5, timeScale eases toward 0.1 while saturation falls
    /// linearly from 1 to 0; from 5 to 7, timeScale eases back toward 1; then the game over level
    /// loads. The loops end on the clock, so the time scale at load is whatever the easing has
    /// reached by then.
    /// </summary>
    IEnumerator GameMenuCoroutine()
    {
        float timeStart = Time.realtimeSinceStartup;

        ColorCorrectionCurves cc = mainCamera.GetComponent<ColorCorrectionCurves>();
        cc.saturation = 1f;
        cc.enabled = true;

        // Indexes the first two DynamicBone components, so the player needs at least two. Their
        // update rate is raised during the slowdown and set to 60 afterwards.
        DynamicBone[] ribbons = playerControl.GetComponentsInChildren<DynamicBone>();
        ribbons[0].m_UpdateRate = 120f;
        ribbons[1].m_UpdateRate = 120f;
        while (Time.realtimeSinceStartup < timeStart + 5)
        {
            // Time.deltaTime is scaled, so the lerp slows as time slows. At 60 fps and scale 0.1,
            // deltaTime is about 0.00167 and the step factor about 0.0167 per frame.
            SetTimeScale(Mathf.Lerp(GetTimeScale(), 0.1f, Time.deltaTime * 10f));

            // At 2.5 s saturation is 0.5, and it nears 0 as the 5 s mark is reached.
            cc.saturation = 1f - ((Time.realtimeSinceStartup - timeStart) / 5f);
            yield return null;
        }
        ribbons[0].m_UpdateRate = 60f;
        ribbons[1].m_UpdateRate = 60f;
        while (Time.realtimeSinceStartup < timeStart + 7)
        {
            SetTimeScale(Mathf.Lerp(GetTimeScale(), 1f, Time.deltaTime * 10f));
            yield return null;
        }

        StoryManager.Get().LoadLevel(gameOverLevel, SetGameOverMenuPostAction, false, false, Color.black, 1);
    }


    /// <summary>
    /// Uses the cache first, then an object tagged MasterManager, then a prefab loaded from
    /// Resources. Instantiating the prefab runs its Awake before GetComponent reads it.
    /// </summary>
    public static
    MasterManager Get () 
    {
        if (masterManager == null)
        {
            GameObject managerObject = GameObject.FindGameObjectWithTag("MasterManager");
            if (managerObject == null)
            {
                managerObject = Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager")) as GameObject;
            }
            masterManager = managerObject.GetComponent<MasterManager>();
        }
        return masterManager;
    }

    public
    static bool playerInGamePause()
    {
        // Counts as paused during dialog playback, a playing cutscene, or while the cutscene
        // camera is in use.
        return
            dialogPlayer.IsPlaying() ||
            cutSceneManager.IsPlaying() ||
            cutSceneManager.IsUsingCutsceneCamera();
    }

    public
    static bool playerMasterPause()
    {
        // Widest pause check: any state other than Play, any in-game state other than Gameplay, or
        // any in-game pause.
        return
            GameManager.GetGameState() != GameManager.GameState.Play             || 
            GameManager.GetInGameState() != GameManager.InGameState.Gameplay     ||
            playerInGamePause();

    }

    public
    static bool playerQuestPause()
    {
        // Unlike playerMasterPause, dialog does not count, and only the LinkMenu and Cutscene
        // in-game states count.
        return
            GameManager.GetGameState() != GameManager.GameState.Play ||
            GameManager.GetInGameState() == GameManager.InGameState.LinkMenu ||
            GameManager.GetInGameState() == GameManager.InGameState.Cutscene ||
            cutSceneManager.IsPlaying() ||
            cutSceneManager.IsUsingCutsceneCamera();
    }

    public
    static bool playerBossPause()
    {
        // Depends only on game states. Play with one of the flute, link or weapon menus counts,
        // but cutscenes and dialog do not.
        return
            GameManager.GetGameState() != GameManager.GameState.Play ||
            GameManager.GetInGameState() == GameManager.InGameState.FluteMenu ||
            GameManager.GetInGameState() == GameManager.InGameState.LinkMenu  ||
            GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu 
            ;
    }

    public void UpdatePlayerLinks()
    {
        // some links to gameObject in new scene may have been lost because awake okly occured once after all loads (
        // this is not true during save and load and teleporting
        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerControl = player.GetComponent<MainCharacterControl>();
            }
            if (player != null)
            {
                playerCharacterController = player.GetComponent<CharacterController>();
            }
        }

        if (mainCamera == null)
        {
            // The camera control component is cached with the camera, and the F3 screenshot and
            // the zero-time-scale camera update use it.
            mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
            if (mainCamera != null)
            {
                mainCameraControl = mainCamera.GetComponent<MouseCameraControl>();
            }
        }
    }

    

    /// <summary>
    /// Shared static references that other code reads without a MasterManager instance. They stay
    /// null until Awake or UpdatePlayerLinks assigns them.
    /// </summary>
    public static GameObject player;
    public static MainCharacterControl playerControl;
    public static CharacterController playerCharacterController;
    public static GameObject mainCamera;
    public static MouseCameraControl mainCameraControl;
    public static DialogPlayer dialogPlayer;
    public static CutSceneManager cutSceneManager;

    /// <summary>
    /// Quadratic curve from a 0 to 1 fade alpha to mixer attenuation: 0 gives 0, 0.5 gives -20, and
    /// 1 gives -80.
    /// </summary>
    float MapFrom01ToAttenuation(float slider01)
    {
        return slider01 * slider01 * -80f;
    }


    void Update()
    {
        UpdateMaster();

    }

    void UpdateMaster()
    {

        // Real-time delta since the previous UpdateMaster, independent of time scale and freezes.
        lastDeltaTime   = Time.realtimeSinceStartup - lastUpdateTime;
        lastUpdateTime  = Time.realtimeSinceStartup;

        if (lastDeltaTime > highestDeltaTime)
        {
            highestDeltaTime = lastDeltaTime;
        }
        // The fps figure is 1 / delta truncated to an int. A delta of 0.02 shows 50 fps.
        UIManager.Get().SetAlwaysInfo((int)(1 / lastDeltaTime) + " fps\n" + globalLocalization.GetLine("gameUnderDev"));


        // Prefs are pushed to the mixer every frame, so F9 and F10 or menu changes apply on the
        // next frame. The master level follows the UI fade through MapFrom01ToAttenuation.
        masterMixer.SetFloat("Sound", PlayerPrefs.GetFloat("MasterSoundVolume"));
        masterMixer.SetFloat("Music", PlayerPrefs.GetFloat("MasterMusicVolume"));
        masterMixer.SetFloat("Master", MapFrom01ToAttenuation(UIManager.Get().GetFadeAlpha()));
        masterMixer.SetFloat("lowPassFrequency", 22000f);

        // Pause or Delete breaks into the editor's pause, and only in debug builds or the editor.
        if (Input.GetKeyDown(KeyCode.Pause) || Input.GetKeyDown(KeyCode.Delete))
        {
            if (Debug.isDebugBuild || Application.isEditor)
            {
                Debug.Break();
            }                
        }

        if (GameManager.GetGameState() == GameManager.GameState.Play)
        {
            // Uses scaled deltaTime, so slow motion and freezes add less play time. It runs before
            // the Loading return below.
            SavedGame.Get().playedTime += Time.deltaTime;
        }

        if (GameManager.GetGameState() == GameManager.GameState.Loading)
        {
            // Everything below is skipped while loading, including SetEngineTimeScale, so
            // timeFreeze does not count down during a load.
            return;
        }

        if (Input.GetKeyDown(KeyCode.F1))
        {
            DateTime time = DateTime.Now;
            // Builds a name like yyyyMMdd_HHmmss.png. Month, day and time fields are padded to two
            // digits.
            string screenshotName = time.Year + time.Month.ToString("D2") + time.Day.ToString("D2")
                + "_" + time.Hour.ToString("D2") + time.Minute.ToString("D2") + time.Second.ToString("D2") + ".png";
            if (!Application.isEditor)
            {
                // Outside the editor, the screenshot is written one directory above the working
                // directory. In the editor, a fixed local folder is used.
                ScreenCapture.CaptureScreenshot("../" + screenshotName);
            }
            else
            {
                ScreenCapture.CaptureScreenshot("/media/devuser/Donnees/tmp/screenshots/" + screenshotName);
            }
        }

        if (Input.GetKeyDown(KeyCode.F2) && Debug.isDebugBuild)
        {
            DateTime time = DateTime.Now;
            string screenshotName = time.Year + time.Month.ToString("D2") + time.Day.ToString("D2")
                + "_" + time.Hour.ToString("D2") + time.Minute.ToString("D2") + time.Second.ToString("D2") + ".png";
            // Supersize factor 2 renders the capture at twice the screen resolution.
            ScreenCapture.CaptureScreenshot(@"E:\tmp\screenshots\" + screenshotName, 2);
        }

        if (Input.GetKeyDown(KeyCode.F3) && Debug.isDebugBuild)
        {

            // Pauses the game so the high-resolution render captures one still frame.
            SetTimeScale(0f);

            DateTime time = DateTime.Now;

            string savePath = @"E:\tmp\screenshots\"
                              + time.Year + time.Month.ToString("D2") + time.Day.ToString("D2")
                              + "_" + time.Hour.ToString("D2") + time.Minute.ToString("D2") + time.Second.ToString("D2") + ".png";

            int factor = 6;
            // The render is 6 times the screen size, so a 1920x1080 screen gives 11520x6480.
            mainCameraControl.TakeScreenshot(Screen.width * factor, Screen.height * factor);

            byte[] bytes = mainCameraControl.screenShot.EncodeToPNG();

            try
            {
                File.WriteAllBytes(savePath, bytes);
                Debug.Log(string.Format("Took screenshot to: {0}", savePath));
            }
            finally
            {
                // Runs even if writing the file throws. It sets timeScale back to 1, not to the
                // value it had before F3.
                SetTimeScale(1f);
            }
        }

        
        if (Input.GetKeyDown(KeyCode.F7))
        {
            highestDeltaTime = 0;
        }

        if (Input.GetKeyDown(KeyCode.F9))
        {
            Debug.Log("NO MUSIC");
            // Any value other than exactly -80, including the -5 default, becomes -80. Pressing
            // again gives 0, not the earlier value.
            if (PlayerPrefs.GetFloat("MasterMusicVolume") == -80f)
            {
                PlayerPrefs.SetFloat("MasterMusicVolume", 0f);
            }
            else
            {
                PlayerPrefs.SetFloat("MasterMusicVolume", -80f);
            }
        }
        if (Input.GetKeyDown(KeyCode.F10))
        {
            // Same toggle as F9, applied to the sound volume.
            if (PlayerPrefs.GetFloat("MasterSoundVolume") == -80f)
            {
                PlayerPrefs.SetFloat("MasterSoundVolume", 0f);
            }
            else
            {
                PlayerPrefs.SetFloat("MasterSoundVolume", -80f);
            }
        }

        if (Input.GetKeyDown(KeyCode.Home))
        {
            if (Debug.isDebugBuild || allowCheats || Application.isEditor)
            {
                Debug.Log("Add world map zones");
                GameObject[] loadingZones = GameObject.FindGameObjectsWithTag("LoadingZone");
                foreach (GameObject lzObject in loadingZones)
                {
                    // Marks the level behind every LoadingZone in the loaded scenes as visited in
                    // the story dictionary.
                    string levelName = lzObject.GetComponent<LoadingZone>().levelName;
                    SavedGame.Get().story[levelName + "Visited"] = "Visited";
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.End))
        {
            if (Debug.isDebugBuild || allowCheats || Application.isEditor)
            {
                // Closes menus, resets player data, saves a new slot, and then loads the "hub"
                // level with a white fade.
                Debug.Log("PLAY HUB  !");
                UIManager.Get().CloseAllMenus();
                StoryManager.Get().InitPlayerData();
                SaveLoadManager.Get().CreateAndSaveNewSlot(false);
                StoryManager.Get().LoadLevel("hub", null, true, true, Color.white, 2f);
            }
        }

        if (input.GetButtonDown("Fire1") && UIManager.Get().IsCutSceneHelpVisible() && CutSceneManager.Get().IsCurrentSceneEscapable())
        {
            CutSceneManager.Get().EscapeCurrentCutscene();
        }

        if (input.GetButtonDown("UIMenu"))
        {
            // In Play, UIMenu opens the in-game menu unless the link menu is open. In Menu state,
            // it acts as Back.
            if (GameManager.GetGameState() == GameManager.GameState.Play &&
                        GameManager.GetInGameState() != GameManager.InGameState.LinkMenu )
            {
                UIManager.Get().InGameMenu();
            }
            else if (GameManager.GetGameState() == GameManager.GameState.Menu)
            {
               UIManager.Get().Back();
            }
        }

        if (input.GetButtonDown("UICancel") || input.GetButtonDown("HackBack"))
        {
            // Cancel goes back only while a menu is open and it is not the Controls screen.
            if (GameManager.GetGameState() == GameManager.GameState.Menu &&
                UIManager.Get().GetMenuState() != UIManager.MenuState.Closed &&
                UIManager.Get().GetMenuState() != UIManager.MenuState.Controls)
            {
                UIManager.Get().Back();
            }
        }

        // engine time scale is the result of all time scale and freeze
        SetEngineTimeScale(timeScale * masterTimeScale);

        // Checks the product, not timeFreeze. When either multiplier is zero the camera is updated
        // from here. During a freeze with a nonzero product it is not.
        if (masterTimeScale *timeScale == 0 && mainCameraControl != null)
        {
            mainCameraControl.UpdateCamera();
        }

        // Runs after the time scale is applied, so O and L changes reach the engine on the next
        // frame.
        UpdateCheatCodes();
       
    }

    void UpdateCheatCodes()
    {

        // Cheats are ignored in Menu state and outside debug builds and the editor unless
        // allowCheats is set. Some keys below also require the editor.
        if (GameManager.GetGameState() == GameManager.GameState.Menu)
        {
            return;
        }
        if (!Debug.isDebugBuild && !allowCheats && !Application.isEditor)
        {
            return;
        }



        // give money
        if (Input.GetKeyDown(KeyCode.F4))
        {
            SavedGame.Get().hero.money += 1000;
        }

        // give climb force and skip missions
        if (Input.GetKeyDown(KeyCode.F5))
        {
            // Doubles the climb force maximum on each press and refills the current force. It then
            // enables three missions and completes one.
            SavedGame.Get().hero.climbForceMax *= 2;
            SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
            SavedGame.Get().hero.EnableMission("theStolenMagnetite");
            SavedGame.Get().hero.EnableMission("theEgg");
            SavedGame.Get().hero.EnableMission("theBoDojo");
            SavedGame.Get().story["redMagnetiteFound"] = string.Empty;

            SavedGame.Get().hero.MissionComplete("theStolenMagnetite");
            SavedGame.Get().story["aqualumsMap"] = "Found";
            SavedGame.Get().dialogs["lemonade"]  = "Said";
            SavedGame.Get().dialogs["wedding"]   = "Said";
            SavedGame.Get().dialogs["woofy"]     = "Said";
        }
        // Give the guardian stuff (link, equipment...)
        if (Input.GetKeyDown(KeyCode.F6))
        {
            // Remove link thief city cutscene
            if (!SavedGame.Get().story.ContainsKey("linkFound"))
            {
                SavedGame.Get().story.Add("linkFound", string.Empty);
            }

            if (!SavedGame.Get().inventory.ContainsKey("link"))
            {
                SavedGame.Get().inventory.Add("link", 1);
            }

            SavedGame.Get().story["linkUsed"] = "Used";
            SavedGame.Get().story["itemMenuOpened"] = "Opened";

            //items
            SavedGame.Get().hero.EnableItem(ItemName.Bo);
            SavedGame.Get().hero.EnableItem(ItemName.Arrow);
            SavedGame.Get().hero.EnableItem(ItemName.Stones);
            SavedGame.Get().hero.EnableItem(ItemName.Grapple);
            SavedGame.Get().hero.EnableItem(ItemName.Bomb);
            SavedGame.Get().hero.EnableItem(ItemName.RegenFruit);
            SavedGame.Get().hero.EnableItem(ItemName.Flute);
            SavedGame.Get().hero.EnableItem(ItemName.MagneticArrow);
            SavedGame.Get().hero.EnableItem(ItemName.Apple);
            SavedGame.Get().hero.EnableItem(ItemName.ConchShell);
            
          
            SavedGame.Get().hero.EnableItem(ItemName.MagneticGauntlet);

            SavedGame.Get().hero.EnableItem(ItemName.Fins);


            // Ammo and grapple range grow on every press: grapple range doubles each time.
            SavedGame.Get().hero.items[(int) ItemName.Arrow        ].ammo += 10;
            SavedGame.Get().hero.items[(int) ItemName.MagneticArrow].ammo += 100;
            SavedGame.Get().hero.items[(int) ItemName.Bomb         ].ammo += 50;

            SavedGame.Get().hero.items[(int)ItemName.Grapple       ].range *= 2f;
            Debug.Log("Graple Range " + SavedGame.Get().hero.items[(int)ItemName.Grapple].range);
            SavedGame.Get().hero.items[(int)ItemName.RegenFruit    ].ammo += 30;
            SavedGame.Get().hero.items[(int) ItemName.Apple        ].ammo += 10;

            SavedGame.Get().story["tutorialFinished"] = string.Empty;
            SavedGame.Get().controls.primary = ItemName.Bo;

            SavedGame.Get().story["animals"] = string.Empty;
            SavedGame.Get().story["flowers"] = string.Empty;
            SavedGame.Get().story["paintings"] = string.Empty;

            NotificationManager.Get().AddNotif(globalLocalization.GetLine("godMode"));

            // animals
            SavedGame.Get().animals["turtle"] = 4;
            SavedGame.Get().animals["koi"] = 1;
            SavedGame.Get().animals["seagull"] = 1;
            SavedGame.Get().animals["sheep"] = 3;


            // paintings
            SavedGame.Get().paintings["painting1"] = 2;
            SavedGame.Get().paintings["painting2"] = 1;
            SavedGame.Get().paintings["painting4"] = 4;
            SavedGame.Get().paintings["painting7"] = 2;
            SavedGame.Get().paintings["painting10"] = 5;


            // flowers
            SavedGame.Get().flowers["lilypad"] = 1;
            // Adds to an existing count instead of replacing it, so repeated presses keep adding
            // 4.
            if (SavedGame.Get().flowers.ContainsKey("tulip"))
            {
                SavedGame.Get().flowers["tulip"] += 4;
            }
            else
            {
                SavedGame.Get().flowers["tulip"] = 4;
            }


            SavedGame.Get().flowers["viola"] = 2;
            SavedGame.Get().flowers["whiteLilypad"] = 1;


            // other
            SavedGame.Get().story["scene020_globalAqualumsContestSeen"] = "Seen";

            // all maps
            SavedGame.Get().story["boDungeonMap"] = "Found";
            SavedGame.Get().story["greenIslandMap"] = "Found";
            SavedGame.Get().story["pirateIslandMap"] = "Found";
            SavedGame.Get().story["captainKeyFound"] = "Found";
            SavedGame.Get().story["captainKey2Found"] = "Found";
            SavedGame.Get().story["robotKeyFound"] = "Found";
            SavedGame.Get().story["collectionRoomKeyFound"] = "Found";
            SavedGame.Get().story["robotKey2Found"] = "Found";
            SavedGame.Get().story["prisonMap"] = "Found";
            SavedGame.Get().story["eagleIslandMap"] = "Found";
            SavedGame.Get().story["aqualumsMap"] = "Found";
            SavedGame.Get().story["aqualumsVillaMap"] = "Found";
            SavedGame.Get().story["desertMap"] = "Found";
            SavedGame.Get().story["desertFactoryMap"] = "Found";
            SavedGame.Get().story["fightDemoMap"] = "Found";
            SavedGame.Get().story["guardianWatersMap"] = "Found";
            SavedGame.Get().story["kisugiTowerMap"] = "Found";
            SavedGame.Get().story["oceanHeartMap"] = "Found";
            SavedGame.Get().story["pirateArenaMap"] = "Found";
            SavedGame.Get().story["pirateIslandMap"] = "Found";
            SavedGame.Get().story["pirateWarehouseMap"] = "Found";
            SavedGame.Get().story["villa1Map"] = "Found";
            SavedGame.Get().story["whaleShoreMap"] = "Found";
            SavedGame.Get().story["windGuardianTowerMap"] = "Found";


            SavedGame.Get().inventory["magnetiteCapsule"] = 2;
            SavedGame.Get().inventory["collectionRoomKey"] = 1;
            SavedGame.Get().inventory["leverArm"] = 2;
            SavedGame.Get().inventory["robotKey"] = 1;
            SavedGame.Get().inventory["robotKey2"] = 1;
            SavedGame.Get().inventory["musicLia"] = 1;
            SavedGame.Get().inventory["musicGrow"] = 1;
            SavedGame.Get().inventory["musicDayNight"] = 1;
            SavedGame.Get().inventory["musicSleep"] = 1;
            SavedGame.Get().inventory["musicHidden"] = 1;
            SavedGame.Get().inventory["animalDetector"] = 1;
            SavedGame.Get().inventory["flowerDetector"] = 1;

            if (!SavedGame.Get().inventory.ContainsKey("flippyStatue"))
            {
                SavedGame.Get().inventory.Add("flippyStatue", 1);
            }
            else
            {
                SavedGame.Get().inventory["flippyStatue"] ++;
            }

            // This assignment replaces the "Found" value written earlier for pirateArenaMap.
            SavedGame.Get().story["pirateArenaMap"] = "found";
            SavedGame.Get().story["slingshotDungeonMap"] = "found";
           
            SavedGame.Get().dialogs["talDontGoInWater"] = "Said";
            SavedGame.Get().dialogs["talTurtle1"] = "Said";
            SavedGame.Get().dialogs["apple"] = "Said";
            SavedGame.Get().dialogs["regenFruit"] = "Said";
            SavedGame.Get().dialogs["arrows"] = "Said";
            SavedGame.Get().dialogs["bomb"] = "Said";
            SavedGame.Get().dialogs["talTurtle1"] = "Said";
            SavedGame.Get().dialogs["talReno"] = "Said";

            // Increments when present and starts at 1 otherwise, so each press adds one idol.
            if ( SavedGame.Get().inventory.ContainsKey("desertIdol") )
            {
                SavedGame.Get().inventory["desertIdol"]++;
            }
            else
            {
                SavedGame.Get().inventory["desertIdol"] = 1;
            }

            if (!SavedGame.Get().inventory.ContainsKey("guardKey"))
            {
                SavedGame.Get().inventory.Add("guardKey", 1);
            }
            else
            {
                SavedGame.Get().inventory["guardKey"]++;
            }

            SavedGame.Get().dialogs["magneticHarmonicCore"] = "Said";
            
            
            // Marks every enabled mission as read and already announced, and completed ones as
            // announced done.
            foreach (Mission m in SavedGame.Get().hero.missions)
            {
                if (m.enabled)
                {
                    m.read = true;
                    m.advertisedNew = true;
                    if (m.done)
                    {
                        m.advertisedDone = true;
                    }
                }
            }
        }
       
        if (Input.GetKeyDown(KeyCode.F8))
        {
            // Takes back three items granted by F6.
            SavedGame.Get().inventory.Remove("leverArm");
            SavedGame.Get().inventory.Remove("robotKey");
            SavedGame.Get().inventory.Remove("robotKey2");
        }

        // invisibility
        if (Input.GetKeyDown(KeyCode.I))
        {
            // I, H and F each flip one flag per press.
            playerControl.invisible = !playerControl.invisible;
        }

        // HUD Off
        if (Input.GetKeyDown(KeyCode.H))
        {
            hideGameHUD = !hideGameHUD;
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            showHitbox = !showHitbox;
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            SavedGame.Get().hero.EnableItem(ItemName.Flute);
            SavedGame.Get().inventory["musicLia"    ] = 1;
            SavedGame.Get().inventory["musicGrow"   ] = 1;
            SavedGame.Get().inventory["musicDayNight"] = 1;
            SavedGame.Get().inventory["musicSleep"  ] = 1;
            SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo += 100;
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            // Steps of 0.1 clamped to the range 0.1 to 3, so from 1.0 one press gives 1.1. These
            // keys never bring the master scale to zero.
            masterTimeScale = Mathf.Clamp(masterTimeScale + 0.1f, 0.1f, 3f);
            Debug.Log("Master Time Scale = " + masterTimeScale);
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            masterTimeScale = Mathf.Clamp(masterTimeScale - 0.1f, 0.1f, 3f);
            Debug.Log("Master Time Scale = " + masterTimeScale);
        }
        if (Input.GetKeyDown(KeyCode.B))
        {
            // Needs a BlackWater object in a loaded scene; FindObjectOfType returns null
            // otherwise.
            GameObject.FindObjectOfType<BlackWater>().SetCured();
        }
        
        if (Application.isEditor && Input.GetKeyDown(KeyCode.N))
        {
            SaveLoadManager.Get().CreateAndSaveNewSlot(true);
        }
        
        if (Input.GetKeyDown(KeyCode.C))
        {
            SavedGame.Get().hero.climbForceMax *= 2;
            SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
        }


        if (Application.isEditor && Input.GetKeyDown(KeyCode.U))
        {
            // Editor only: U toggles the OilPaint effect on the main camera, and T and Y lower or
            // raise its customStrength by one.
            MasterManager.mainCamera.GetComponent<OilPaint.OilPaint>().enabled      = !MasterManager.mainCamera.GetComponent<OilPaint.OilPaint>().enabled;
        }

        if (Application.isEditor && Input.GetKeyDown(KeyCode.T))
        {
            MasterManager.mainCamera.GetComponent<OilPaint.OilPaint>().customStrength --;
        }

        if (Application.isEditor && Input.GetKeyDown(KeyCode.Y))
        {
            MasterManager.mainCamera.GetComponent <OilPaint.OilPaint>().customStrength ++;
        }

        if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            SavedGame.Get().story["tutorialFinished"] = string.Empty;
            // The first press enables the gauntlet. Later presses double the climb force instead.
            if (!SavedGame.Get().hero.items[(int)ItemName.MagneticGauntlet].enabled)
            {
                SavedGame.Get().hero.EnableItem(ItemName.MagneticGauntlet);
            }
            else
            {
                SavedGame.Get().hero.climbForceMax *= 2;
                SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
            }
            NotificationManager.Get().AddNotif("Magnetic Gauntlet enabled with climb Force " + SavedGame.Get().hero.climbForceMax);
        }

        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            NotificationManager.Get().AddNotif("Bo enabled");
            SavedGame.Get().hero.EnableItem(ItemName.Bo);
        }

        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            NotificationManager.Get().AddNotif("RegenFruit enabled");
            SavedGame.Get().hero.EnableItem(ItemName.RegenFruit);
            SavedGame.Get().hero.items[(int) ItemName.RegenFruit].ammo += 30;
        }

        if (Input.GetKeyDown(KeyCode.Keypad3))
        {
            NotificationManager.Get().AddNotif("Stones enabled");
            SavedGame.Get().hero.EnableItem( ItemName.Stones );
        }

        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            NotificationManager.Get().AddNotif("Fins/swim enabled");
            SavedGame.Get().hero.EnableItem( ItemName.Fins );
        }

        if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            NotificationManager.Get().AddNotif("Flute enabled");
            SavedGame.Get().hero.EnableItem( ItemName.Flute );
            SavedGame.Get().inventory["musicLia"    ] = 1;
        }

        if (Input.GetKeyDown(KeyCode.Keypad6))
        {
            NotificationManager.Get().AddNotif("Arrow enabled");
            SavedGame.Get().hero.EnableItem( ItemName.Arrow );
            SavedGame.Get().hero.items[(int)ItemName.Arrow        ].ammo += 10;
        }
        if (Input.GetKeyDown(KeyCode.Keypad7))
        {
            NotificationManager.Get().AddNotif("MagneticArrow enabled");
            SavedGame.Get().hero.EnableItem( ItemName.MagneticArrow );
            SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo += 100;
        }
        if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            NotificationManager.Get().AddNotif("Bomb enabled");
            SavedGame.Get().hero.EnableItem( ItemName.Bomb );
            SavedGame.Get().hero.items[(int)ItemName.Bomb         ].ammo += 10;
        }
        if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            // The first press enables the grapple. Later presses double its range, and the
            // notification shows the new range.
            if (!SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled)
            {
                SavedGame.Get().hero.EnableItem( ItemName.Grapple );
            }
            else
            {
                SavedGame.Get().hero.items[(int)ItemName.Grapple].range *= 2f;
            }
            NotificationManager.Get().AddNotif("Graple Range " + SavedGame.Get().hero.items[(int)ItemName.Grapple].range);
        }

       
        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            NotificationManager.Get().AddNotif("Apple enabled");
            SavedGame.Get().hero.EnableItem( ItemName.Apple );
            SavedGame.Get().hero.items[(int)ItemName.Apple].ammo += 10;
        }

        if (Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            NotificationManager.Get().AddNotif("Turtle enabled");
            SavedGame.Get().hero.EnableItem( ItemName.ConchShell );
        }

        if (Input.GetKeyDown(KeyCode.KeypadMultiply))
        {
            NotificationManager.Get().AddNotif("magneticHarmonicCore enabled");
            SavedGame.Get().dialogs["magneticHarmonicCore"] = "Said";
        }

        if (Input.GetKeyDown(KeyCode.KeypadPeriod))
        {
            NotificationManager.Get().AddNotif("Link enabled");
            // Gives the link and sets the linkFound story flag, which F6 also sets.
            SavedGame.Get().inventory["link"] = 1;
            SavedGame.Get().story["linkFound"] = string.Empty;
        }
    }

    /// <summary>
    /// Fills the static price table. Indexer assignment overwrites existing entries, so running it
    /// again does not throw.
    /// </summary>
    void InitFlowerPrices()
    {
        flowerPrices["flower"] = 3;
        flowerPrices["tulip"] = 8;
        flowerPrices["viola"] = 5;
        flowerPrices["lilypad"] = 9;
        flowerPrices["whiteLilypad"] = 11;
    }

    public static Dictionary<string, int> flowerPrices = new Dictionary<string, int>();

    /// <summary>
    /// Unity level-loaded message. When the loaded level is named "credits", Camera.main is placed
    /// at a fixed pose, and this needs a main camera to exist.
    /// </summary>
    void OnLevelWasLoaded( int level)
    {
        // set camera a cool position to show credits in the background
        if ( Application.loadedLevelName == "credits")
        {
            Camera.main.transform.position = new Vector3(14.59f, 29.6f, -13.83f);
            Camera.main.transform.rotation = Quaternion.identity;
        }

    }

}

/*
 * Drives a loading screen: Start removes leftover UI and asset managers, picks day or night, then
 * runs two coroutines, one loading the day or night sprite-manager scene additively and one
 * loading the "ui" scene with activation held back. Update eases a displayed progress value toward
 * the average progress of the IAsyncLoad components found once the assets have loaded. When the
 * eased value has caught up and every loader reports complete, it lets the "ui" scene activate.
 * The loader and its LoadingScreen survive that scene change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
http://docs.unity3d.com/Documentation/ScriptReference/AsyncOperation.html
http://docs.unity3d.com/Documentation/ScriptReference/Application.LoadLevelAsync.html
*/

public class AsyncLoader : MonoBehaviour
{
    /// <summary>
    /// Assigned while Start is still running, because StartCoroutine executes LoadUi up to its
    /// first yield; Update later sets allowSceneActivation on it.
    /// </summary>
    public AsyncOperation UiLoadAsync = null;
    public AsyncOperation SpriteManagerAsync = null;

    float mValue = 0.0f;        // progress bar drawn at this value
    float mCurrentValue = 0.0f; // short-hand expression of all of the Async Loaders
    float mMaxValue;            // a value of 1 will maintain an essentially fixed speed for the progress bar
    /// <summary>
    /// Divides mMaxValue to give the per-frame step of the eased bar: 1 / 40 = 0.025, so moving
    /// from 0 to 1 takes 40 frames.
    /// </summary>
    float mSpeed;

    /// <summary>
    /// Filled only at the end of LoadAssets; while empty, Progress reports 1 and IsComplete depends
    /// on mIsLoaded alone.
    /// </summary>
    List<IAsyncLoad> mAsyncLoadObjects = null;

    public string NextScene;
    /// <summary>
    /// PauseManager sets this back to true on resume; while false, Update never releases the ui
    /// scene even when loading is done.
    /// </summary>
    public bool AdvanceToNextSceneEnabled = true;
    public GameObject LoadingScreen = null;

    bool mIsLoaded = false;
    /// <summary>
    /// Overwritten by every Awake, so with more than one AsyncLoader the last one to wake is
    /// returned by Instance.
    /// </summary>
    static public AsyncLoader sInstance = null;

    public static AsyncLoader Instance
    {
        get
        {
            return sInstance;
        }
    }

    bool mUiIsLoaded = false;

	// Use this for initialization
	void Awake()
    {
        mAsyncLoadObjects = new List<IAsyncLoad>();        
        sInstance = this;
    }

    public void Start()
    {
        mValue = 0.0f;
        mCurrentValue = 0.0f;
        mMaxValue = 1.0f;
        mSpeed = 40.0f;
        
        // Destroy takes effect at frame end and LoadAssets yields before searching, so its
        // FindObjectOfType calls do not return the old managers.
        CleanUpUi();
        UnloadAssets();

        DetermineAndSetQualityLevel();
        // Precedence is forcenight over forceday over the nightUnlocked lock; e.g. nightUnlocked 0
        // with forcenight 1 still gives night.
        bool isNight = DayNightUtil.IsNightNow();
        if (PlayerPrefs.GetInt("nightUnlocked") == 0)
        {
            isNight = false;
        }
        if (PlayerPrefs.GetInt("forceday") > 0)
        {
            isNight = false;
        }
        if (PlayerPrefs.GetInt("forcenight") > 0)
        {
            isNight = true;
        }
        mUiIsLoaded = false;
        StartCoroutine(LoadAssets(isNight));
        StartCoroutine(LoadUi());

        // Both survive the ui scene load; Update later only deactivates this object, it does not
        // destroy it.
        DontDestroyOnLoad(LoadingScreen);
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        bool done = true;
        
        mValue = this.Progress();
        // Exact float equality can hold because the stepping below clamps mCurrentValue onto
        // mValue with Min and Max.
        done &= mValue == mCurrentValue;
        done &= this.IsComplete();

        // Allowing activation lets the held ui load finish and replace the scene; deactivating
        // this object stops further Update calls, so this block runs once.
        if (done && AdvanceToNextSceneEnabled && NextScene != string.Empty)
        {
            mAsyncLoadObjects.Clear();
            UiLoadAsync.allowSceneActivation = true;
            gameObject.SetActive(false);
        }

        // Steps toward the target by mMaxValue / mSpeed per frame without overshooting; e.g. from
        // 0.98 toward 1.0 with a 0.025 step it lands exactly on 1.0.
        if (mCurrentValue > mValue)
        {
            mCurrentValue = Mathf.Max(mValue, mCurrentValue - (mMaxValue / mSpeed));
        }
        if (mCurrentValue < mValue)
        {
            mCurrentValue = Mathf.Min(mValue, mCurrentValue + (mMaxValue / mSpeed));
        }
    }

    /// <summary>
    /// Averages the loaders' Progress values; e.g. two loaders at 0.5 and 1.0 give 0.75.
    /// </summary>
    public float Progress()
    {
        if (mAsyncLoadObjects.Count == 0)
        {
            return 1.0f;
        }

        float progress = 0.0f;

        foreach (IAsyncLoad loadObject in mAsyncLoadObjects)
        {
            progress += loadObject.Progress();
        }

        return (progress / mAsyncLoadObjects.Count);
    }

    /// <summary>
    /// An empty list contributes true, so before LoadAssets finishes the result is false from
    /// mIsLoaded alone.
    /// </summary>
    public bool IsComplete()
    {
        bool complete = true;

        foreach (IAsyncLoad loadObject in mAsyncLoadObjects)
        {
            complete &= loadObject.IsComplete();
        }        

        return complete && mIsLoaded;
    }   

    /// <summary>
    /// Finds old UI instances and destroys them.
    /// This is in here just incase the squirrel ui has been active in the scene.
    /// </summary>
    public void CleanUpUi()
    {
        // GameObject.Find matches active objects by exact name, so inactive or renamed leftovers
        // stay in place.
        GameObject uieventproxy = GameObject.Find("UIEventProxy");
        if (uieventproxy != null)
        {
            Destroy(uieventproxy);
        }

        GameObject uiinputproxy = GameObject.Find("UIInputProxy");
        if (uiinputproxy != null)
        {
            Destroy(uiinputproxy);
        }

        GameObject uiRoot = GameObject.Find("UI Root");
        if (uiRoot != null)
        {
            Destroy(uiRoot);
        }

        GameObject manager = GameObject.Find("LocalizationManager");
        if(manager != null)
        {
            Destroy(manager);
        }

        manager = GameObject.Find("UIContentManager");
        if (manager != null)
        {
            Destroy(manager);
        }

        manager = GameObject.Find("UINavigator");
        if (manager != null)
        {
            Destroy(manager);
        }

        manager = GameObject.Find("UISpriteManager");
        if (manager != null)
        {
            Destroy(manager);
        }
    }

    public void UnloadAssets()
    {
        if (World.Instance != null)
        {
            World.Instance.DestroyTerrain();
        }        

        // These are the names LoadAssets assigns, so managers from an earlier run are found
        // whichever scene they came from.
        GameObject spriteManager = GameObject.Find("SpriteManager");
        if (spriteManager != null)
        {
            SpriteManager manager = spriteManager.GetComponent<SpriteManager>();
            manager.UnloadEverything();
            Destroy(spriteManager);
        }

        GameObject animatorManager = GameObject.Find("AnimatorManager");
        if (animatorManager != null)
        {
            AnimatorManager manager = animatorManager.GetComponent<AnimatorManager>();
            manager.UnloadEverything();
            Destroy(animatorManager);
        }
    }

	// http://docs.unity3d.com/Documentation/ScriptReference/Application.LoadLevelAdditiveAsync.html
	public IEnumerator LoadAssets(bool isNight)
    {
        mIsLoaded = false;

		// load sprite manager
        GameObject spriteManager = null;
        GameObject animatorManager = null;
        // Only the scene name depends on isNight; the code after the yield expects the loaded
        // scene to contain a SpriteManager and an AnimatorManager.
        if (isNight) 
        {
			SpriteManagerAsync = Application.LoadLevelAdditiveAsync("spritemanagernight");
        } else {
        	SpriteManagerAsync = Application.LoadLevelAdditiveAsync("spritemanagerday");
        }
		yield return SpriteManagerAsync;
		
		// names are changed so another iteration of game options doesn't skip loading the scene because it's there with the old name
		spriteManager = FindObjectOfType<SpriteManager>().gameObject;
		animatorManager = FindObjectOfType<AnimatorManager>().gameObject;
        spriteManager.name = "SpriteManager";
        animatorManager.name = "AnimatorManager";
		
        DontDestroyOnLoad(spriteManager);
        DontDestroyOnLoad(animatorManager);

		// If the quality settings change between server fulfillments
		// then the terrain grid of the world needs to reload some assets
        mIsLoaded = true;

        // Terrain is rebuilt only after the new managers exist, mirroring UnloadAssets, which
        // destroys it before removing them.
        if (World.Instance != null)
        {
            World.Instance.CreateTerrain();
        }

        mAsyncLoadObjects.Clear();

        // Collects every IAsyncLoad now present, including those just loaded; from here on
        // Progress averages them.
        IAsyncLoad[] loadobjects = FindObjectsOfType<IAsyncLoad>();
        mAsyncLoadObjects.AddRange(loadobjects);
    }

	public IEnumerator LoadUi()
    {
		// load squirrel ui
        UiLoadAsync = Application.LoadLevelAsync("ui");
        // With activation off the operation does not finish, so this coroutine resumes only after
        // Update sets allowSceneActivation to true.
        UiLoadAsync.allowSceneActivation = false;
		yield return UiLoadAsync;

        mUiIsLoaded = true;
    }

    public static string GetSpriteManagerAssetName(bool isNight)
    {
        if (isNight)
        {
            return "sprites/SpriteManagerNight";
        }
        else
        {
            return "sprites/SpriteManager";
        }
    }

    public static string GetAnimatorManagerAssetName(bool isNight)
    {
        if (isNight)
        {
            return "sprites/AnimatorManagerNight";
        }
        else
        {
            return "sprites/AnimatorManager";
        }
    }

    /// <summary>
    /// Handhelds with more than 512 MB of system memory and all non-handheld devices get level 2;
    /// handhelds with 512 MB or less get level 1.
    /// </summary>
    public void DetermineAndSetQualityLevel()
    {
        int qualityLevel = 2;
        if (SystemInfo.deviceType == DeviceType.Handheld)
        {
            if (SystemInfo.systemMemorySize > 512)
            {
                qualityLevel = 2;
            }
            else
            {
                qualityLevel = 1;
            }
        }
        QualitySettings.SetQualityLevel(qualityLevel);
    }

    public bool IsLoaded
    {
        get { return mIsLoaded; }
    }

    public float TotalProgress
    {
        // Plain mean of the two operations, both of which must have been started; e.g. ui at 0.9
        // and sprites at 0.5 gives 0.7.
        get { return (UiLoadAsync.progress + SpriteManagerAsync.progress) / 2.0f; }
    }
}

/*
 * Runs a screen-wipe-covered level change. LoadLevelAsync records the level name and callback and
 * starts the wipe in. OnScreenWipeInCompleted then starts an async load of the loading-screen
 * scene. Its completion starts the async load of the requested level, and that completion
 * schedules the wipe out and fires the caller's callback. Update polls both pending loads every
 * frame. LoadLevel skips all of this and loads synchronously, but it still records the name.
 */
using UnityEngine;

public class BackgroundLevelManager : MonoBehaviour
{
    public Camera backdropCamera;
    public ScreenWipe wipeUI;

    /// <summary>
    /// Starts an async level load as soon as it is constructed and fires its callback exactly once,
    /// when the load reports done.
    /// </summary>
    private class LoadOperationWithCompletion
    {
        private string levelName;
        private LoadCompleteDelegate completionDelegate;

        private AsyncOperation loadOperation;
        
        public LoadOperationWithCompletion( string _levelName, LoadCompleteDelegate _completionDelegate )
        {
            levelName = _levelName;
            completionDelegate = _completionDelegate;
            loadOperation = Application.LoadLevelAsync(_levelName);
        }

        /// <summary>
        /// Returns false while loading. On the frame the load is done, it fires the callback, drops
        /// the operation so the callback cannot fire again, and returns true. Later calls also
        /// return true.
        /// </summary>
        public bool Update()
        {
            if (loadOperation != null)
            {
                if (loadOperation.isDone)
                {
                    if (completionDelegate != null)
                    {
                        completionDelegate(levelName);
                    }
                    
                    loadOperation = null;
                    
                    return true;
                }
            
                return false;
            }
            
            return true;
        }
    }    
    
    // This is the loading screen level that's loaded last, that lets the player know that
    // we're about to load their new level
    private readonly bool forceSyncLoading = false;
    private const string kLoadingScreenScene = "LoadingScreenScene";

    private LoadOperationWithCompletion loadingScreenLoad;
    private LoadOperationWithCompletion actualLevelLoad;
    private string currentLevelName;

    public delegate void LoadCompleteDelegate(string levelName);

    private LoadCompleteDelegate loadCompletionDelegate;

    void Awake()
    {
        if (wipeUI == null)
        {
            throw new MissingReferenceException("Can't have a background level manager without a wipe UI");
        }
    }
    
    void Start()
    {
        wipeUI.ForceToOut();
        wipeUI.SetActiveState(false);
    }

    // Whatever operation we're doing needs to notice when loads are finished
    private void TickLoadOperation( ref LoadOperationWithCompletion loadOperation )
    {
        if (loadOperation != null)
        {
            if (loadOperation.Update())
            {
                loadOperation = null;
            }
        }
    }

    public void Update()
    {
        // The loading screen is ticked first. When it finishes, OnLoadingScreenLoaded creates
        // actualLevelLoad, which gets its first poll on the next line in the same frame.
        TickLoadOperation(ref loadingScreenLoad);
        TickLoadOperation(ref actualLevelLoad);
    }

    private void OnLoadingScreenLoaded(string _levelName)
    {
        // The loaded scene's name is ignored. The real load uses currentLevelName, as recorded by
        // LoadLevelAsync.
        actualLevelLoad = new LoadOperationWithCompletion( currentLevelName, OnLevelLoaded );
    }

    private void DelayedWipeOut()
    {
        wipeUI.StartTransitionOut();
    }

    /// <summary>
    /// Completion callback for the requested level, not the loading screen.
    /// </summary>
    private void OnLevelLoaded(string _levelName)
    {
        // Give the level a change to at least render to one frame for
        // one frame, so it doesnt' pop .25 seconds later
        Invoke("DelayedWipeOut", .25f);
        
        if (loadCompletionDelegate != null)
        {
            loadCompletionDelegate(_levelName);
        }
    }

    public void LoadLevel( string levelName )
    {
        // Recording the name here makes a later LoadLevelAsync for the same level return false.
        currentLevelName = levelName;
        Application.LoadLevel(levelName);
    }
    
    private void OnScreenWipeInCompleted()
    {
        if (forceSyncLoading)
        {
            string levelName = currentLevelName;
            // The callback is taken and cleared before loading, so it runs once and is not left
            // behind for a later load.
            LoadCompleteDelegate capturedDelegate = loadCompletionDelegate;
            loadCompletionDelegate = null;
            
            LoadLevel(levelName);
            
            if (capturedDelegate != null)
            {
                capturedDelegate(levelName);
            }

            wipeUI.StartTransitionOut();
        }
        else
        {
            // Begin loading the loading screen
            loadingScreenLoad = new LoadOperationWithCompletion
                (
                    kLoadingScreenScene,
                    OnLoadingScreenLoaded
                );
        }
    }

    /// <summary>
    /// Deactivates the wipe once it has fully transitioned out.
    /// </summary>
    private void OnScreenWipeOutCompleted()
    {
        wipeUI.SetActiveState(false);
    }

    /// <summary>
    /// levelName must not be null, since Equals is called on it. Example: asking for "RaceShop"
    /// while currentLevelName is already "RaceShop" returns false and changes nothing. Asking for
    /// any other name returns true.
    /// </summary>
    public bool LoadLevelAsync( string levelName, LoadCompleteDelegate completionDelegate )
    {
        if (!levelName.Equals(currentLevelName))
        {
            currentLevelName = levelName;
            loadCompletionDelegate = completionDelegate;
            // Only the wipe starts here; the actual loading waits for OnScreenWipeInCompleted.
            wipeUI.SetActiveState(true);
            wipeUI.StartTransitionIn();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Both backdrop methods do nothing when no camera is assigned.
    /// </summary>
    private void EnableCoverBackdrop()
    {
        if (backdropCamera != null)
        {
            backdropCamera.enabled = true;
        }
    }

    private void HideCoverBackdrop()
    {
        if (backdropCamera != null)
        {
            backdropCamera.enabled = false;
        }
    }
}

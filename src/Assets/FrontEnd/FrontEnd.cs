/*
 * Acts as the single front-end controller. It keeps screens and popups registered by name,
 * switches the current screen, and keeps a stack of popups layered above that screen. Pushing a
 * popup disables input below it and puts its camera one step above the deepest camera in use. It
 * then moves the popup backdrop and status bar to match. Dismissing a popup restores the next
 * popup or the screen in the same way. A static instance set in Awake gives other code access, and
 * reloading the front-end scene goes through the background level manager before the main screen
 * is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class FrontEnd : MonoBehaviour 
{

    public Game Game;
    public StatusBarUI statusBarUI;
    public NotificationUI notificationsUI;
    public MapBackdrop mapBackdropUI;
    public OptionsMenu optionsMenu;
    public PopupBackdrop popupBackdrop;
    public FPSHelper framerateHelper;
    public CameraTapDetector backgroundCameraTapDetector;
    public SponsorUnlockPopup sponsorUnlockPopup;

    /// <summary>
    /// Set either by registering the screen named initialScreen or by ChangeScreenTo. PushPopup,
    /// DismissPopup and CurrentScreenName read it without a null check, so a screen must be current
    /// before they run.
    /// </summary>
    private BasicScreen currentScreen;
    /// <summary>
    /// The last element is the topmost popup. ActivePopup and DismissPopup both work from the end
    /// of the list.
    /// </summary>
    private List<BasicPopup> popupStack = new List<BasicPopup>();
    private Dictionary<string, BasicPopup> popups = new Dictionary<string, BasicPopup>();
    /// <summary>
    /// Cleared once matched, so only the first registered screen with this name becomes current.
    /// </summary>
    public string initialScreen = "main";
    private Dictionary<string, BasicScreen> screens = new Dictionary<string, BasicScreen>();
    public BackgroundLevelManager backgroundLevelManager;
    private readonly string kFrontEndSceneName = "RaceShop";

    private static FrontEnd Instance
    {
        get;
        set;
    }

    public static FrontEnd S_Instance()
    {
        return Instance;
    }

    public void RegisterScreen( BasicScreen screen )
    {
        // The check happens before Add, and Dictionary.Add throws on a duplicate screen name.
        // Every non-initial screen starts inactive.
        bool isInitail = (screen.name == this.initialScreen);
        
        screens.Add(screen.name, screen);
        
        if (isInitail)
        {
            Instance.initialScreen = null;
            Instance.currentScreen = screen;
            screen.MakeActive(true);
        }
        else
        {
            screen.MakeActive(false);
        }
    }

    public void RegisterPopup( BasicPopup popup )
    {
        // As with screens, a duplicate popup name throws, and each popup starts inactive.
        popups.Add(popup.name, popup);
        popup.MakeActive(false);
    }
    
    void EnableScreenInteractivityForComponent( Component component, bool enable )
    {
        if (component == null)
            return;
        
        // Interaction is toggled through the InteractiveScreen on the same GameObject. If it is
        // missing, only a warning is logged.
        InteractiveScreen iscreen = component.gameObject.GetComponent<InteractiveScreen>();
        if (iscreen != null)
        {
            iscreen.EnableInteraction(enable);
        }
        else
        {
            DebugOut.LogWarning("No InteractiveScreen component found for " + component.name);
        }
    }

    public BasicPopup FindPopup( string name )
    {
        if (popups.ContainsKey(name))
        {
            return popups[name];
        }

        return null;
    }

    public void PushPopup( string name )
    {
        PushPopup(name, false);
    }
    
    public void PushPopup( string name, bool forceUseOfBackdrop ) 
    {
        if (popups.ContainsKey(name))
        {
            this.EnableScreenInteractivityForComponent(this.currentScreen, false);
    
            // The depth becomes the largest of 0, the screen camera, the notifications camera and
            // every stacked popup. Example: screen 2, notifications 5 and one popup at 6 put the
            // new popup at 7, the backdrop at 6.5 and the status bar at 9.5.
            float depth = 0;
            depth = Mathf.Max(currentScreen.CameraDepth, depth);

            if (notificationsUI != null)
            {
                depth = Mathf.Max(notificationsUI.CameraDepth, depth);
            }
            
            BasicPopup existingPopup = null;
            foreach ( BasicPopup popup in popupStack )
            {
                this.EnableScreenInteractivityForComponent(popup, false);
                
                depth = Mathf.Max(popup.CameraDepth, depth);
                // After the loop this holds the previous topmost popup, or null if the stack was
                // empty. That decides who is told about the push.
                existingPopup = popup;
            }
            
            BasicPopup newPopup = popups[name];
            
            // A popup already in the stack is still pushed, so it appears in the stack twice.
            if ( this.PopupIsInStack(newPopup) )
            {
                DebugOut.LogWarning(string.Format("{0} is already in the popup stack, but it is being pushed again", newPopup.name));
            }
            
            popupStack.Add(newPopup);

            newPopup.MakeActive(true);
            newPopup.CameraDepth = depth + 1;
            
            // The backdrop is shown when forced, when the screen asks for it, or when the popup
            // shows the status bar.
            bool useBackdrop = forceUseOfBackdrop || currentScreen.usePopupBackdrop || newPopup.showStatusBar;
            ShiftFocusDepth(depth + 1, useBackdrop);
            
            // The status bar is turned on only if it is off. DismissPopup later turns it off when
            // neither the next popup nor the screen shows it.
            if (newPopup.showStatusBar == true && statusBarUI.barEnabled == false)
            {
                EnableStatusBarUI(true, newPopup.backButtonEnabled, false);
            }
            
            statusBarUI.backButtonEnabled = newPopup.backButtonEnabled;
            
            if (existingPopup != null)
            {
                existingPopup.OnHigherPopupPushed(newPopup);
            }
            else
            {
                currentScreen.OnPopupPushed(newPopup);
            }
            
            // Notifications stay locked while any popup is stacked, and are unlocked only when the
            // stack empties.
            this.LockNotificationsUI(true);
        }
        else
        {
            DebugOut.LogError("Unknown popup " + name);
        }
    }
    
    public BasicPopup ActivePopup
    {
        get
        {
            if (popupStack.Count > 0)
            {
                int popupIdx = popupStack.Count - 1;
                return popupStack[popupIdx];
            }
            
            return null;
        }
    }
    
    public bool PopupIsInStack( BasicPopup popup )
    {
        foreach ( BasicPopup i in popupStack )
        {
            if (popup == i)
            {
                return true;
            }
        }
        
        return false;
    }

    public void DismissPopup()
    {
        if (popupStack.Count > 0)
        {
            int popupIdx = popupStack.Count - 1;
            
            BasicPopup toDismiss = popupStack[popupIdx];
    
            toDismiss.MakeActive(false);
            popupStack.RemoveAt(popupIdx);
            
            // True when the screen hides the status bar but the dismissed popup showed it, meaning
            // the bar was turned on for this popup.
            bool didTemporarilyShowStatusBar = (currentScreen.showStatusBar == false && toDismiss.showStatusBar == true);

            if (popupStack.Count > 0)
            {
                // There's still another higher popup in the stack.
                // Re-enable interaction for it and shift our focus depth appropriately
                BasicPopup next = popupStack[popupStack.Count - 1];
                this.EnableScreenInteractivityForComponent(next, true);
                
                bool useBackdrop = currentScreen.usePopupBackdrop || next.showStatusBar;
                // The next popup's own camera depth becomes the focus depth, so the backdrop sits
                // half a step beneath it.
                this.ShiftFocusDepth(next.CameraDepth, useBackdrop);
                statusBarUI.backButtonEnabled = next.backButtonEnabled;

                if (didTemporarilyShowStatusBar && !next.showStatusBar)
                {
                    EnableStatusBarUI(false, statusBarUI.backButtonEnabled, false);
                }
                
                next.OnHigherPopupDismissed(toDismiss);
            }
            else
            {
                // The popup stack is empty
                // Re-enable input for the current screen and go back to its focus depth.
                this.EnableScreenInteractivityForComponent(currentScreen, true);
                
                bool useBackdrop = currentScreen.usePopupBackdrop;
                // With no popups left, the screen's screenDepth is used rather than its camera
                // depth.
                this.ShiftFocusDepth(currentScreen.screenDepth, useBackdrop);
                this.LockNotificationsUI(false);
                
                statusBarUI.backButtonEnabled = currentScreen.backButtonEnabled;

                if (didTemporarilyShowStatusBar && !currentScreen.showStatusBar)
                {
                    EnableStatusBarUI(false, statusBarUI.backButtonEnabled, false);
                }
                
                currentScreen.OnPopupDismissed(toDismiss);
            }
        }
        else
        {
            DebugOut.LogError("Popping a popup when none is current");
        }
    }

    public BasicScreen CurrentScreen
    {
        get
        {
            return currentScreen;
        }
    }

    public string CurrentScreenName
    {
        get
        {
            return currentScreen.name;
        }
    }
    
    public static bool IsRunningGame
    {
        get
        {
            return (Instance != null);
        }
    }
    
    private void Awake()
    {
        // A second FrontEnd only logs an error; it still replaces the stored instance.
        if (Instance != null)
        {
            DebugOut.LogError("Trying to create more than one FrontEnd object");
        }

        Instance = this;

        if (popupBackdrop != null)
        {
            popupBackdrop.Deactivate();
        }
    }

    private void Start()
    {
        if (framerateHelper != null)
        {
            // The framerate display is shown only when DebugUIEnabled is true.
            framerateHelper.enabled = this.DebugUIEnabled;
            framerateHelper.gameObject.SetActive(this.DebugUIEnabled);
        }
    }

    public BasicScreen FindScreen( string screenID )
    {
        if (screens.ContainsKey(screenID))
        {
            return screens[screenID];
        }
        
        return null;
    }

    void ChangeScreenTo( BasicScreen screen )
    {
        // The screen still changes, and any stacked popups stay in the stack.
        if (popupStack.Count > 0)
        {
            DebugOut.LogWarning(string.Format("Changing screen from {0} to {1} while a popup ({2}) is active",
                                              this.CurrentScreenName, screen.name, popupStack[0].name));
        }
        
        // A null screen logs an error and leaves the current screen unchanged.
        if (screen == null)
        {
            DebugOut.LogError("Can't change to null screen");
            return;
        }

        BasicScreen fromScreen = currentScreen;

        if (fromScreen != null && fromScreen.disableCameraControl && screen.disableCameraControl)
        {
            // If camera control was disabled and needs to stay that way, do nothing.
            // If camera control is staying enabled, this won't have any effect.
            RaceShopConfig.EnableCameraControl(false);
        }

        if (currentScreen != null)
        {
            currentScreen.MakeActive(false);
        }

        currentScreen = screen;

        if (currentScreen != null)
        {
            ShiftFocusDepth(currentScreen.screenDepth, currentScreen.usePopupBackdrop);

            currentScreen.MakeActive(true);
        }

        if (fromScreen != null && fromScreen.disableCameraControl && screen.disableCameraControl)
        {
            RaceShopConfig.EnableCameraControl(true);
        }
        
        // The tap detector is set up again after every screen change.
        if (backgroundCameraTapDetector != null)
        {
            RaceShopConfig.SetupCameraTapDetector( backgroundCameraTapDetector );
        }
    }

    /// <summary>
    /// Returns the screen it switched to. For an unknown id it returns null after logging a
    /// warning, and the current screen stays.
    /// </summary>
    public BasicScreen ChangeScreen( string screenID )
    {
        BasicScreen screen = this.FindScreen(screenID);
        
        if (screen != null)
        {
            this.ChangeScreenTo(screen);
        }
        else
        {
            DebugOut.LogWarning(string.Format("Failed to find screen (\"{0}\")", screenID));
        }
        
        return screen;
    }

    public void LoadFrontEndScene()
    {
        backgroundLevelManager.LoadLevel(kFrontEndSceneName);
    }

    public void ReloadMainMenu()
    {
        // While the load runs, the "race.loading" screen is shown. The main screen comes later
        // through OnFrontEndSceneReloaded, once the level manager reports the scene loaded.
        bool loadStarted = backgroundLevelManager.LoadLevelAsync(kFrontEndSceneName, OnFrontEndSceneReloaded);

        if (loadStarted)
        {
            ChangeScreen("race.loading");
        }
        else
        {
            // If the level is already loading or loaded, then just immediately "activate" at the main screen.
            OnFrontEndSceneReloaded(kFrontEndSceneName);
        }
    }

    void OnFrontEndSceneReloaded(string levelName)
    {
        ChangeScreen("main");
    }

    /// <summary>
    /// Does nothing when there is no FrontEnd instance or no game state.
    /// </summary>
    public static void OnTrackAwake(TrackSetup trackSetup)
    {
        if (Instance != null)
        {
            if (Instance.Game.State != null)
            {
                Instance.Game.State.OnTrackAwake(trackSetup);
            }
        }
    }

    public void EnableStatusBarUI( bool enable, bool backButtonEnabled, bool showNextLevelUnlocks )
    {
        if (statusBarUI != null)
        {
            statusBarUI.Activate( enable, backButtonEnabled, showNextLevelUnlocks );
        }
    }

    /// <summary>
    /// Passing true disables interaction on the notifications UI.
    /// </summary>
    private void LockNotificationsUI(bool locked)
    {
        if (notificationsUI != null)
        {
            notificationsUI.EnableInteraction(!locked);
        }
    }

    public void EnableNotificationsUI(bool enable)
    {
        if (notificationsUI != null)
        {
            notificationsUI.EnableUI(enable);
        }
    }
    
    /// <summary>
    /// The back button goes to the topmost popup if there is one, otherwise to the current screen.
    /// </summary>
    public void OnStatusBarBackButtonClick()
    {
        if (ActivePopup != null)
        {
            ActivePopup.OnBackButton();
        }
        else if (currentScreen != null)
        {
            currentScreen.OnBackButton();
        }
    }
    
    public void EnableMapBackdrop( bool enable )
    {
        if (mapBackdropUI != null)
        {
            mapBackdropUI.gameObject.SetActive( enable );
        }
    }
    
    /// <summary>
    /// Places the backdrop half a step below the focus depth and the status bar 2.5 above it.
    /// Example: depth 0.5 gives a backdrop depth of 0, which is not above 0, so the backdrop is
    /// deactivated even when it is wanted.
    /// </summary>
    private void ShiftFocusDepth( float depth, bool useBackdrop )
    {
        if (popupBackdrop != null)
        {
            float backdropDepth = depth - 0.5f;
            if (useBackdrop && backdropDepth > 0)
            {
                popupBackdrop.ActivateAtDepth(backdropDepth);
            }
            else
            {
                popupBackdrop.Deactivate();
            }
        }
        
        if (statusBarUI != null)
        {
            statusBarUI.ShiftToDepth( depth + 2.5f );
        }
    }
    
    public bool DebugUIEnabled
    {
        get
        {
            // Final builds always report false. Otherwise the profile's debugUI flag decides, and
            // the result is false when any link in the chain is null.
            if (global::Game.finalBuild)
            {
                return false;
            }
            
            if (Game != null &&
                Game.State != null &&
                Game.State.Profile != null)
            {
                return Game.State.Profile.debugUI;
            }
            
            return false;
        }
    }

    public bool UnlockSponsor( SponsorDetails sponsorDetails )
    {
        // The popup and save happen only when every link exists and the career state reports a new
        // unlock. A missing link also falls through to the "Already unlocked" log.
        if (Game != null &&
            Game.State != null &&
            Game.State.Profile != null &&
            Game.State.Profile.careerState != null &&
            Game.State.Profile.careerState.UnlockSponsor(sponsorDetails.name))
        {
            if (sponsorUnlockPopup != null)
            {
                sponsorUnlockPopup.justUnlocked = sponsorDetails.name;
                sponsorUnlockPopup.unlockDescription = StringDB.Get(sponsorDetails.UnlockConditionDescription);
                sponsorUnlockPopup.promptTextKey = "SPONSORUNLOCK_PROMPT";

                // Pushed by its GameObject name, so the popup must have been registered under that
                // name.
                this.PushPopup(sponsorUnlockPopup.name);
            }
            
            Game.State.Profile.careerState.Save();
            return true;
        }

        DebugOut.Log("Already unlocked: " + sponsorDetails.name);
        return false;
    }
}

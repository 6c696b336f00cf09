using UnityEngine;

/// <summary>
/// Base of every full-screen page of the front end (main menu, race shop, tuning, results...).
/// The GameObject's name is the screen id that FrontEnd.ChangeScreen() looks up.
/// A screen registers itself with the FrontEnd in Start (some screens declare their own Awake, none its own Start);
/// FrontEnd.RegisterScreen then deactivates every screen but the initial one.
/// </summary>
public class BasicScreen : MonoBehaviour
{
    // ID of the settings entry in the lower bar menus; 1-5 are taken by the race shop
    private const int kMenuButtonSettings = 6;

    public FrontEnd frontEnd;

    // Inspector settings of the screen
    public bool showStatusBar = true;
    public bool backButtonEnabled = true;
    public bool showNextLevelUnlocks = false;
    public bool usePopupBackdrop = false;
    public bool disableCameraControl = false;
    public float screenDepth = 0.0f;
    public string title;

    // Optional parts: the label that shows the title, and the camera that draws this screen
    public UILabel titleLabel;
    public Camera screenCamera;

    private bool m_isActive = false;
    private float m_cameraDepth = 0.0f;

    public GameState GameState
    {
        get
        {
            if (frontEnd != null && frontEnd.Game != null)
            {
                return frontEnd.Game.State;
            }

            return null;
        }
    }

    public FrontEnd FrontEnd
    {
        get { return frontEnd; }
    }

    public float CameraDepth
    {
        get
        {
            if (screenCamera != null)
            {
                return screenCamera.depth;
            }

            return m_cameraDepth;
        }
        set
        {
            m_cameraDepth = value;

            if (screenCamera != null)
            {
                screenCamera.depth = value;
            }
        }
    }

    /// <summary>
    /// The settings (options) entry that every lower bar menu ends with
    /// </summary>
    public LowerBarMenu.ItemSpecification SettingsMenuItemSpecification
    {
        get
        {
            GameObject target = null;
            if (frontEnd != null && frontEnd.optionsMenu != null)
            {
                target = frontEnd.optionsMenu.gameObject;
            }

            return new LowerBarMenu.ItemSpecification(kMenuButtonSettings, "SETTINGS", "ICON_SETTINGS", target, "OnOptionsButtonClick", true);
        }
    }

    protected virtual void Start()
    {
        if (frontEnd == null)
        {
            frontEnd = FrontEnd.S_Instance();
        }

        if (frontEnd != null)
        {
            m_cameraDepth = screenDepth;
            frontEnd.RegisterScreen(this);
        }
        else
        {
            DebugOut.LogError("No FrontEnd to register screen " + name + " with");
        }
    }

    /// <summary>
    /// Editor set-up of the screen's references ([ContextMenu("Setup")] in the subclasses)
    /// </summary>
    public virtual void Setup()
    {
        if (frontEnd == null)
        {
            frontEnd = IterationTools.FindComponentInParents<FrontEnd>(gameObject);
        }
    }

    public void MakeActive(bool active)
    {
        if (active)
        {
            BeforeBecomingActive();

            gameObject.SetActive(true);
            m_isActive = true;

            if (titleLabel != null && !string.IsNullOrEmpty(title))
            {
                titleLabel.text = title;
            }

            if (frontEnd != null)
            {
                frontEnd.EnableStatusBarUI(showStatusBar, backButtonEnabled, showNextLevelUnlocks);
            }

            if (disableCameraControl)
            {
                RaceShopConfig.EnableCameraControl(false);
            }

            OnBecameActive();
        }
        else
        {
            bool wasActive = m_isActive;
            m_isActive = false;

            gameObject.SetActive(false);

            // Screens that were never shown (as at registration) have nothing to undo
            if (wasActive)
            {
                if (disableCameraControl)
                {
                    RaceShopConfig.EnableCameraControl(true);
                }

                OnBecameInactive();
            }
        }
    }

    protected virtual void BeforeBecomingActive()
    {
    }

    protected virtual void OnBecameActive()
    {
    }

    protected virtual void OnBecameInactive()
    {
    }

    public virtual void OnBackButton()
    {
    }

    public virtual void OnPopupPushed(BasicPopup popup)
    {
    }

    public virtual void OnPopupDismissed(BasicPopup popupBeingDismissed)
    {
    }
}

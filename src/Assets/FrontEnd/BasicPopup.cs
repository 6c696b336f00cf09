using UnityEngine;

/// <summary>
/// Base of every popup of the front end. The GameObject's name is the popup id that FrontEnd.PushPopup() looks up.
/// A popup registers itself with the FrontEnd in Awake (subclasses that need their own Awake call base.Awake() last),
/// and FrontEnd.RegisterPopup deactivates it until it is pushed.
/// </summary>
public class BasicPopup : MonoBehaviour
{
    public FrontEnd frontEnd;

    // Inspector settings of the popup
    public bool showStatusBar = false;
    public bool backButtonEnabled = true;

    // The camera that draws this popup; FrontEnd puts it above everything else when pushing
    public Camera popupCamera;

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
            if (popupCamera != null)
            {
                return popupCamera.depth;
            }

            return m_cameraDepth;
        }
        set
        {
            m_cameraDepth = value;

            if (popupCamera != null)
            {
                popupCamera.depth = value;
            }
        }
    }

    protected virtual void Awake()
    {
        if (frontEnd == null)
        {
            frontEnd = FrontEnd.S_Instance();
        }

        if (frontEnd != null)
        {
            frontEnd.RegisterPopup(this);
        }
        else
        {
            DebugOut.LogError("No FrontEnd to register popup " + name + " with");
        }
    }

    public void MakeActive(bool active)
    {
        if (active)
        {
            gameObject.SetActive(true);
            m_isActive = true;

            OnBecameActive();
        }
        else
        {
            bool wasActive = m_isActive;
            m_isActive = false;

            gameObject.SetActive(false);

            // Popups that were never shown (as at registration) have nothing to unload
            if (wasActive)
            {
                OnBecameInactive();
            }
        }
    }

    /// <summary>
    /// Take this popup off the top of the FrontEnd's popup stack
    /// </summary>
    public void DismissSelf()
    {
        if (frontEnd != null && frontEnd.ActivePopup == this)
        {
            frontEnd.DismissPopup();
        }
        else
        {
            DebugOut.LogWarning(string.Format("{0} asked to dismiss itself but it is not the top popup", name));
        }
    }

    protected virtual void OnBecameActive()
    {
    }

    protected virtual void OnBecameInactive()
    {
    }

    public virtual void OnBackButton()
    {
        DismissSelf();
    }

    public virtual void OnHigherPopupPushed(BasicPopup popup)
    {
    }

    public virtual void OnHigherPopupDismissed(BasicPopup popup)
    {
    }
}

/*
 * Drives the top status bar each frame: it shows the bucks, credits and week readouts, the level
 * bar and the next-level pane, and greys out buttons whose popup is already open. Update calls
 * SyncChildren every frame, so the public flags (barEnabled, backButtonEnabled, flashBackButton)
 * and the Activate settings take effect on the next frame. The bucks, energy and credits button
 * handlers work as toggles: a tap closes the popup if it is already active, and otherwise opens it
 * if its CanClick check passes. The three popup references are looked up by name through frontEnd
 * until each is found.
 */
using System;
using UnityEngine;

public class StatusBarUI : MonoBehaviour
{
	public FrontEnd frontEnd;
	public bool barEnabled = true;
	public bool backButtonEnabled = true;
	public bool flashBackButton;
	
	public Camera statusBarCamera;
	public GameObject mainBarPane;
	public GameObject textPane;
	public BoxCollider backButtonCollider;
	public SegmentedEnergyBar energyBar;

	public UILabel creditsLabel; 
    public UILabel bucksLabel; 
    public UILabel weekLabel;

    public SpriteFlasher backButtonSpriteFlasher;
    public UISprite energyButtonTinter;
    public UISprite bucksButtonTinter;
    public UISprite creditsButtonTinter;

    public LevelBar levelBar;
    
    // New level pane
    private bool nextLevelPaneEnabled = true;
    public NextLevelPanel nextLevelPane;
	public GameObject nextLevelTapCollider;
	/// <summary>
	/// Flipped by ToggleNextLevelPane and reset to false by every Activate call.
	/// </summary>
	private bool hideNextLevelPane = false;
	
    public CreditsPurchasePopup creditsPurchasePopup;
    public EnergyPopup energyPopup;
    public BucksPurchasePopup bucksPurchasePopup;
    public GameState gameState;
    public UserProfile userProfile;
    public NotificationPopup notifyPopup; 
	
	// Use this for initialization
	void Start()
	{
		// Without a profile the energy bar is never set up; SyncChildren still runs but skips
		// every profile-based readout.
		if (userProfile == null)
		{
			DebugOut.LogError(string.Format("{0} without a userProfile", DebugUIHelper.ScenePath(gameObject)));
			return;
		}
		
		if (energyBar != null)
		{
			energyBar.Setup(userProfile);
		}
	}
	
	public void EnableUI(bool enable)
	{
		// Toggles the entire UIRoot ancestor, so everything under that root is shown or hidden,
		// not just this bar.
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		if (uiRoot != null)
		{
			uiRoot.gameObject.SetActive(enable);
		}
	}
	
	void Update()
	{
		SyncChildren();

		// Unity also reports the Android hardware back key as Escape, so both inputs reach the
		// same handler, and only while the back button is enabled.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(backButtonEnabled)
			{
				OnBackButtonClick();
			}
		}
	}

    private bool SafeUpdateUILabelText(UILabel label, string newText)
    {
        // SyncChildren runs every frame, so the equality check limits writes, and the pulse, to
        // real changes. The return value is true only when the text was replaced.
        if (label != null && !label.text.Equals(newText))
        {
            label.text = newText;
            TriggerPulse(label);
            return true;
        }
        return false;
    }

    private bool SafeUpdateGlowLabelText(GlowLabel label, string newText)
    {
        // Same change-only rule as the UILabel version, but it resyncs the glow label's children
        // instead of pulsing.
        if (label != null && !label.text.Equals(newText))
        {
            label.text = newText;
            label.SyncChildren();
            return true;
        }
        return false;
    }

    public void SyncChildren()
    {
    	if (mainBarPane != null)
    	{
    	    mainBarPane.gameObject.SetActive(barEnabled);
    	}

        // Each popup is looked up by name only while its reference is null. Once found, it is
        // cached for later frames.
        if (creditsPurchasePopup == null)
            creditsPurchasePopup = frontEnd.FindPopup("CreditsPurchasePopup") as CreditsPurchasePopup;
        if (energyPopup == null)
            energyPopup = frontEnd.FindPopup("EnergyPopup") as EnergyPopup;
        if (bucksPurchasePopup == null)
            bucksPurchasePopup = frontEnd.FindPopup("BucksPurchasePopup") as BucksPurchasePopup;
        
    	if (barEnabled)
        {
            // First draw our children
            if (energyButtonTinter != null)
            {
                // White marks a clickable button and gray a blocked one, using the matching
                // CanClick property.
                energyButtonTinter.color = CanClickEnergyButton ? Color.white : Color.gray;
            }

            if (bucksButtonTinter != null)
            {
                bucksButtonTinter.color = CanClickBucksButton ? Color.white : Color.gray;
            }

            if (creditsButtonTinter != null)
            {
                creditsButtonTinter.color = CanClickCreditsButton ? Color.white : Color.gray;
            }

            if (userProfile != null)
            {
                if (energyBar != null)
                {
                    energyBar.SyncChildren(true);
                }

                // "000" pads to at least three digits; for example 7 shows "007" and 1234 shows
                // "1234".
                SafeUpdateUILabelText(bucksLabel, string.Format("{0:000}", userProfile.playerBucks));

                if (levelBar != null)
                {
                    levelBar.currentLevel = userProfile.playerLevel;
                    levelBar.levelProgress = userProfile.levelProgress;
                    levelBar.SyncChildren();
                }
                if (nextLevelTapCollider != null)
					nextLevelTapCollider.SetActive(nextLevelPaneEnabled);
                if (nextLevelPane != null)
                {
					// The pane is activated or deactivated every frame from ShowNextLevelPane.
					// When shown it lists what unlocks at the next level, so level 4 shows level
					// 5.
					nextLevelPane.gameObject.SetActive(ShowNextLevelPane);
					if(ShowNextLevelPane)
					{
                    	nextLevelPane.InitialiseForLevel(userProfile.playerLevel + 1);
                    	nextLevelPane.SyncChildren();
					}
                }
            }
            bool hasPlayState = (gameState != null && gameState.PlayState != null);
            if (hasPlayState)
            {
                // "C0" is currency with no decimals in the current culture; for example 1500 in
                // en-US gives "$1,500".
                SafeUpdateUILabelText(creditsLabel, gameState.PlayState.PlayerCredits.ToString("C0", System.Globalization.CultureInfo.CurrentCulture));
				// The week readout is blanked during the tutorial.
				if(gameState.InTutorialMode)
				{
					SafeUpdateUILabelText(weekLabel, string.Empty);
				}
				else
				{
                    // The localized template's placeholders are filled in. For example "Week
                    // %CURRENT_WEEK%/%NUM_WEEKS%" with week 3 of a 10-week season gives "Week
                    // 3/10".
                    string baseWeekString = StringDB.Get("STATUS_BAR_WEEK");
                    string weekNumberString = baseWeekString.Replace("%CURRENT_WEEK%", gameState.PlayState.CurrentWeek.ToString());        //week label
                    string fullWeekString = weekNumberString.Replace("%NUM_WEEKS%", gameState.Data.SeasonLength(gameState.PlayState.CurrentSeason).ToString());
                    SafeUpdateUILabelText(weekLabel, fullWeekString);
				}
            }

            if (textPane != null)
            {
				// The text pane and credits label appear only when a play state exists.
				textPane.SetActive(hasPlayState);
            }

            if (creditsLabel != null)
            {
                creditsLabel.gameObject.SetActive(hasPlayState);
            }
        }

		if (backButtonCollider != null)
		{
			// The collider's enabled flag records the last applied state. Sprites are swapped only
			// when backButtonEnabled differs from it, and the flag is updated afterwards.
			if(backButtonEnabled != backButtonCollider.enabled)
			{
				UIImageButton imageButton = backButtonCollider.GetComponent<UIImageButton>();
				if (imageButton != null)
				{
					if(backButtonEnabled)
					{
						imageButton.normalSprite = "statusbar_back";
						imageButton.hoverSprite = imageButton.pressedSprite = "statusbar_backflash";
					}
					else
					{
						imageButton.normalSprite = "statusbar_backgrey";
						imageButton.hoverSprite = imageButton.pressedSprite = "statusbar_backgrey";
					}
					UISprite sprite = backButtonCollider.GetComponent<UISprite>();
					if (sprite != null)
					{
						sprite.spriteName = imageButton.normalSprite;
					}
				}
				backButtonCollider.enabled = backButtonEnabled;
			}
			
			if (backButtonSpriteFlasher != null)
			{
				// The flashing state is pushed every frame, but only when the back button collider
				// exists.
				backButtonSpriteFlasher.SetFlashing(flashBackButton);
			}
		}
    }

    void OnBackButtonClick()
    {
		if (frontEnd != null)
		{
			frontEnd.OnStatusBarBackButtonClick();
		}
    }

    private bool CanClickCreditsButton
    {
        get
        {
            // Blocked while the credits popup sits anywhere in the front end's popup stack, or
            // when there is no play state. It can still be true with a null frontEnd.
            if (frontEnd != null 
                && creditsPurchasePopup != null 
                && frontEnd.PopupIsInStack(creditsPurchasePopup))
            {
                return false;
            }
            if (gameState == null || gameState.PlayState == null)
                return false;
            return true;
        }
    }

    private bool CanClickBucksButton
    {
        get
        {
            // Unlike the credits check, this returns true only when frontEnd and the popup both
            // exist and the popup is not stacked.
            if (frontEnd != null
                && bucksPurchasePopup != null
                && !frontEnd.PopupIsInStack(bucksPurchasePopup))
            {
                return true;
            }

            return false;
        }
    }

    private bool CanClickEnergyButton
    {
        get
        {
            if (frontEnd != null
                && energyPopup != null
                && !frontEnd.PopupIsInStack(energyPopup))
            {
                return true;
            }

            return false;
        }
    }

    void OnEnergyButtonClick()
    {
		DebugOut.Log("OnEnergyButtonClick");
    	if (frontEnd != null && energyPopup != null)
    	{
        	if (frontEnd.ActivePopup == energyPopup)
        	{
            	frontEnd.DismissPopup();
        	}
        	else if (CanClickEnergyButton)
        	{
            	energyPopup.Show(null);
        	}
    	}
    	
    }

    void OnBucksButtonClick()
    {
		DebugOut.Log("OnBucksButtonClick");
        // The network check comes first. Without reachability, the connectivity notice is shown
        // instead of the purchase popup.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            DisplayConnectivityProblem();
        }
        else if (frontEnd != null && bucksPurchasePopup != null)
        {
            if (frontEnd.ActivePopup == bucksPurchasePopup)
            {
                frontEnd.DismissPopup();
            }
            else if (CanClickBucksButton)
            {
                // Any purchase callback left on the popup is cleared before it is pushed by name.
                bucksPurchasePopup.purchasedDelegate = null;                
                frontEnd.PushPopup(bucksPurchasePopup.name);
            }    
        }       
    }

    public void DisplayConnectivityProblem()
    {
        if (notifyPopup != null)
        {
            // The notification is configured and activated before it is pushed, so it is ready
            // when it reaches the popup stack.
            notifyPopup.SetCurrentNotification(new NotificationUI.Notification("BUY_BUCKS_FAILURE_NO_NETWORK", null));
            notifyPopup.MakeActive(true);
            frontEnd.PushPopup(notifyPopup.name);
        } 
    }

    void OnCreditsButtonClicked()
    {
		DebugOut.Log("OnCreditsButtonClicked");
    	
        if (frontEnd != null 
            && creditsPurchasePopup != null 
            && gameState != null 
            && gameState.PlayState != null)
        {
            if (frontEnd.ActivePopup == creditsPurchasePopup)
            {
                frontEnd.DismissPopup();
            }
            else if (CanClickCreditsButton)
            {
                // The credits popup receives the current play state and the pack provider from
                // game data.
                creditsPurchasePopup.Show( gameState.PlayState, gameState.Data.creditsPackProvider);
            }
        }
		
    }
	
	public void ShiftToDepth(float depth)
	{
		if (statusBarCamera != null)
		{
			// Among cameras, a higher depth renders later, so it draws on top of lower-depth
			// cameras.
			statusBarCamera.depth = depth;
		}
	}

    private void TriggerPulse(UILabel label)
    {
        var tween = label.gameObject.GetComponent<TweenScale>();
        if (tween != null)
        {
            // Reset before Play restarts the scale tween from its start on every text change, even
            // mid-pulse.
            tween.Reset();
            tween.Play(true);
        }        
    }

	/// <summary>
	/// This sets the visibility flags read by SyncChildren on the next frame, and it always
	/// un-hides the next-level pane.
	/// </summary>
	public void Activate(bool enable, bool _backButtonEnabled, bool _showNextLevelUnlocks)
	{
		barEnabled = enable;
		backButtonEnabled = _backButtonEnabled;
		nextLevelPaneEnabled = _showNextLevelUnlocks;
		hideNextLevelPane = false;
	}
	
	private void ToggleNextLevelPane()
	{
    	hideNextLevelPane = !hideNextLevelPane;
		SyncChildren();
	}
	
	private bool ShowNextLevelPane
	{
		get
		{
			// All five conditions must hold. The pane stays hidden while any popup is active, and
			// at player level 0 or below.
			return nextLevelPaneEnabled && !hideNextLevelPane && frontEnd.ActivePopup == null && userProfile != null && userProfile.playerLevel > 0;
		}
	}
}

/*
 * Drives a pair of purchase buttons, one paying in credits and one in bucks, and connects their
 * clicks to this object by message name. Start fills missing references from the root Game object,
 * then SyncChildren pushes the prices and lock flags onto the child buttons, and OnEnable repeats
 * that sync. A credits click either deducts the credits or opens the part exchange popup for the
 * shortfall. A bucks click pays at once, asks for confirmation, or opens the bucks store first.
 * Each successful path sends the configured message name to target.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/WELMENIX/Purchase Button Pair")]
public class PurchaseButtonPair : MonoBehaviour
{
	public GameState gameState;
	
	public UserProfile userProfile;
	public BucksPurchasePopup bucksPopup;
	public PartExchangePopup partExchangePopup;
	public PurchaseConfirmPopup confirmPopup;
	
	
	/// <summary>
	/// Private and filled only from game.Data in EstablishDefaults, then handed to the part
	/// exchange popup when credits run short.
	/// </summary>
	ICreditsPackProvider creditsPackProvider;
	
	public MenuButton2 creditsButton;
	public MenuButton2 bucksButton;
	
	public GameObject target;
	
	public int creditsAmount = 99999;
	public int bucksAmount = 99;
	public bool requireConfirmation = true;
	public string onSuccessfulCreditPurchase;
	public string onSuccessfulBucksPurchase;
	
	public bool lockCreditsButton;
	public bool lockBucksButton;
	
	public bool showZeroBucksCost = false;
	
	// Use this for initialization
	void Start () 
	{
		EstablishDefaults();
		SyncChildren();
	}
	
	void OnEnable()
	{
		SyncChildren();
	}
	
	/// <summary>
	/// Fills only references that are still null, so values set in the inspector take priority.
	/// Child buttons found by the names "CreditsButton" and "BucksButton" are retargeted so their
	/// clicks arrive here as OnAttemptPurchaseWithCredits and OnAttemptPurchaseWithBucks.
	/// </summary>
	void EstablishDefaults()
	{
		Game game = Game.FindRootGameObject(gameObject);
		if (game != null)
		{
			if (userProfile == null) userProfile = game.State.Profile;
			if (gameState == null) gameState = game.State;
			if (bucksPopup == null) bucksPopup = game.FrontEnd.FindPopup("BucksPurchasePopup") as BucksPurchasePopup;
			if (partExchangePopup == null) partExchangePopup = game.FrontEnd.FindPopup("PartExchangePopup") as PartExchangePopup;
			if (confirmPopup == null) confirmPopup = game.FrontEnd.FindPopup("PurchaseConfirmPopup") as PurchaseConfirmPopup;
			
			if (creditsPackProvider == null) creditsPackProvider = game.Data.creditsPackProvider;
		}
		
		if (creditsButton == null)
		{
			Transform child = gameObject.transform.FindChild("CreditsButton");
			if (child != null)
			{
				creditsButton = child.gameObject.GetComponent<MenuButton2>();
				creditsButton.target = gameObject;
				creditsButton.functionName = "OnAttemptPurchaseWithCredits";
			}
		}
		
		if (bucksButton == null)
		{
			Transform child = gameObject.transform.FindChild("BucksButton");
			if (child != null)
			{
				bucksButton = child.gameObject.GetComponent<MenuButton2>();
				bucksButton.target = gameObject;
				bucksButton.functionName = "OnAttemptPurchaseWithBucks";
			}
		}
	}
	
	void OnAttemptPurchaseWithCredits()
	{
		if (creditsButton.locked) return;
		
		if (gameState != null && gameState.PlayState != null)
		{
			// For a shortfall the popup gets the price, the current balance and the difference,
			// for example a price of 500 with 320 held gives creditsToBuy 180.
			if (creditsAmount > gameState.PlayState.PlayerCredits)
			{
				int creditsToBuy = creditsAmount - gameState.PlayState.PlayerCredits;
				partExchangePopup.Show(
					creditsAmount, 
					gameState.PlayState.PlayerCredits, 
					creditsToBuy,
					creditsPackProvider,
					OnSuccessfulPartExchange, 
					OnCancelledPartExchange);
			}
			else
			{
				gameState.PlayState.UseCredits(creditsAmount);
				gameState.PlayState.Save(Game.DefaultKeyStore);
				
				if (target != null)
				{
					target.SendMessage(onSuccessfulCreditPurchase);
				}
			}
		}
		else
		{
			// Without a play state nothing is deducted, but the target still gets the success
			// message so the flow can continue.
			DebugOut.LogWarning(DebugUIHelper.ScenePath(gameObject) + " could not find a gameState object to use");
			
			if (target != null)
			{
				target.SendMessage(onSuccessfulCreditPurchase);
			}
		}
	}
	
	/// <summary>
	/// The parameters hide the fields, so the deduction uses the credits amount reported back by
	/// the popup rather than the creditsAmount field.
	/// </summary>
	void OnSuccessfulPartExchange(int creditsAmount, int bucksAmount)
	{
		if (gameState != null && gameState.PlayState != null)
		{
			gameState.PlayState.UseCredits(creditsAmount);
			gameState.PlayState.Save();
		}
		
		if (target != null)
		{
			target.SendMessage(onSuccessfulCreditPurchase);
		}
	}
	
	/// <summary>
	/// Cancelling changes no balance, so only the button display is refreshed.
	/// </summary>
	void OnCancelledPartExchange()
	{
		SyncChildren();
	}
	
	
	void PromptForBucksPurchase()
	{
		if (bucksPopup != null)
		{
			// The callback is set before the popup is pushed so that a completed bucks purchase
			// returns to OnBucksPurchased.
			bucksPopup.purchasedDelegate = OnBucksPurchased;
			bucksPopup.frontEnd.PushPopup(bucksPopup.name);
		}
		else
		{
			DebugOut.LogError("No BucksPurchasePopupCarousel available");
		}
	}
	
	void OnBucksPurchased()
	{
		// Resyncs first so the buttons reflect the new balance, then checks again whether the
		// bucks now cover the price.
		SyncChildren();
		
		if (bucksAmount > userProfile.playerBucks)
		{
			DebugOut.Log("Still not enough bucks after purchase");
			OnPurchaseWithBucksCancelled();
		}
		else
		{
			OnPurchaseWithBucksConfirmed(bucksAmount);
		}
	}
	
	void OnAttemptPurchaseWithBucks()
	{
		if (bucksButton.locked) return;
		
		// A zero or negative price skips the balance check and the confirmation step.
		if (bucksAmount <= 0)
		{
			OnPurchaseWithBucksConfirmed(bucksAmount);
		}
		else if (bucksAmount > userProfile.playerBucks)
		{
			PromptForBucksPurchase();
		}
		else if (requireConfirmation && confirmPopup != null)
		{
			confirmPopup.Activate(bucksAmount, OnPurchaseWithBucksConfirmed, OnPurchaseWithBucksCancelled);
		}
		else
		{
			OnPurchaseWithBucksConfirmed(bucksAmount);
		}
	}
	
	void OnPurchaseWithBucksCancelled()
	{
	}
	
	void OnPurchaseWithBucksConfirmed(int _amount)
	{
		if (userProfile != null)
		{
			// The balance is checked again here because this is reached from the confirm popup,
			// from the bucks store callback and directly. The check and the deduction use the
			// bucksAmount field.
			if (bucksAmount > userProfile.playerBucks)
			{
				DebugOut.LogError("Somehow confirmed the bucks purchase without enough bucks to satisfy it");
			}
			else
			{
				userProfile.UseBucks(bucksAmount);
				userProfile.Save();
				
				if (target != null)
				{
					target.SendMessage(onSuccessfulBucksPurchase);
				}
			}
		}
		else
		{
			DebugOut.LogWarning(DebugUIHelper.ScenePath(gameObject) + " could not find a userProfile object to use");
			
			if (target != null)
			{
				target.SendMessage(onSuccessfulBucksPurchase);
			}
		}
	}

	/// <summary>
	/// The context menu entry lets the editor run the sync by hand.
	/// </summary>
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		if (creditsButton != null)
		{
			if (creditsAmount > 0)
			{
				// A positive price becomes a dollar label, for example 250 gives "$250", and zero
				// or less leaves the label empty.
				creditsButton.labelText = string.Format("${0}", creditsAmount);
			}
			else
			{
				creditsButton.labelText = string.Empty;
			}
			
			bool shouldLockButton = lockCreditsButton;
			creditsButton.locked = shouldLockButton;
			creditsButton.SyncChildren();
		}
		
		if (bucksButton != null)
		{
			bucksButton.locked = lockBucksButton;
			
			// The bucks label and its icon show when the price is positive or when
			// showZeroBucksCost is set, so a price of 0 with that flag shows "0" with the icon.
			if (bucksAmount > 0 || showZeroBucksCost)
			{
				bucksButton.labelText = bucksAmount.ToString();
				
				if (bucksButton.icon != null) bucksButton.icon.enabled = true;
			}
			else
			{
				bucksButton.labelText = string.Empty;
				
				if (bucksButton.icon != null) bucksButton.icon.enabled = false;
			}
			bucksButton.SyncChildren();
		}
	}
}

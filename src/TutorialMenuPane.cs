/*
 * One selectable tutorial card. Its owner sets the public state fields and calls SyncChildren to
 * push them into the backdrop, title bar, label and star rating. A click plays a sound and, when
 * the pane is unlocked, hands the pane to the enclosing TutorialMenuScreen.
 */
using UnityEngine;

public class TutorialMenuPane : MonoBehaviour {
	public bool focused;
	public bool locked;
	public int rating;
	
	public int paneIndex;
	public int paneCount;
	public string displayName;
	public string description;
	
	public string onClickedMessage;
	
	public StarRating starRating;
	public UISlicedSprite backdrop;
	public UISlicedSprite titleBarBackdrop;
	public UILabel titleLabel;
	public BoxCollider tapCollider;
	
	public string focusedBarSprite = "BAR_YELLOW";
	public string unfocusedBarSprite = "BAR_RED";
	public string lockedBarSprite = "BAR_GREY";
	
	public Color focusedBarText = Color.black;
	public Color unfocusedBarText = Color.white;
	public Color lockedBarText = Color.black;
	
	public Color unlockedBackdropTint = Color.white;
	public Color lockedBackdropTint = Color.grey;
	
	public Color lockedLabelColour = new Color(1.0f, 1.0f, 1.0f, 0.5f);
	public Color unlockedLabelColour = Color.white;
	
	/// <summary>
	/// Locked overrides focus: a locked pane always gets the locked bar sprite and locked text
	/// colour, whatever focused says. Each child is optional and skipped when unassigned, and the
	/// title is shown in upper case.
	/// </summary>
	public void SyncChildren() {
		if(backdrop != null) {
			backdrop.color = locked ? lockedBackdropTint : unlockedBackdropTint;
		}
		
		if(titleLabel != null) {
			var colour = focused ? focusedBarText : unfocusedBarText;
			if(locked) {
				colour = lockedBarText;
			}
			titleLabel.color = colour;
			titleLabel.text = displayName.ToUpper();
		}
		
		if(titleBarBackdrop != null) {
			var barSprite = focused ? focusedBarSprite : unfocusedBarSprite;
			if(locked) {
				barSprite = lockedBarSprite;
			}
			titleBarBackdrop.spriteName = barSprite;
		}
		
		if(starRating != null) {
			starRating.rating = rating;
			starRating.SyncChildren();
		}
	}
	
	/// <summary>
	/// A locked pane only plays the error sound. An unlocked one finds the nearest
	/// TutorialMenuScreen among its parent objects and lets it choose between focusing the pane and
	/// starting it.
	/// </summary>
	void OnPaneClicked() {
		if(locked) {
			AudioController.PlayEvent("SFX_ERROR");
		} else {
			AudioController.PlayEvent("SFX_SELECT");
			TutorialMenuScreen screen = IterationTools.FindComponentInParents<TutorialMenuScreen>(gameObject);
			if (screen != null)
			{
				screen.OnTutorialPaneClicked(this);
			}
		}
	}
}

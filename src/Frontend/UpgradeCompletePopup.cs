/*
 * Queues completed upgrades and shows them one at a time in a popup. Callers add entries with
 * PushUpgradeCompletion, then call Show, which takes the first entry and pushes the popup only if
 * the queue had one. Each Continue takes the next entry and refreshes the prompt and image. Once
 * the queue is empty the popup is dismissed, and the shown entry resets to a null attribute.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UpgradeCompletePopup : BasicPopup {
	public UILabel promptLabel;
	public UITexture attributeImage;
	
	/// <summary>
	/// First in, first out: entries are removed from index 0, so completions display in the order
	/// they were pushed.
	/// </summary>
	private List<KeyValuePair<UpgradeAttributeState,UpgradeSpecialisation.Type>> justCompleted
		= new List<KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>>();
	/// <summary>
	/// Entry currently on screen; a null Key means nothing is showing, and SyncChildren then leaves
	/// the children unchanged.
	/// </summary>
	private KeyValuePair<UpgradeAttributeState,UpgradeSpecialisation.Type> showing
		= new KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>(null, UpgradeSpecialisation.Type.None);
	
	public void PushUpgradeCompletion(UpgradeAttributeState attribute, UpgradeSpecialisation.Type specialisation)
	{
		justCompleted.Add(new KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>(attribute, specialisation));
	}
	
	public void Show()
	{
		if (PopNextCompletion()) {
			frontEnd.PushPopup(name);
		}
	}
	
	private bool PopNextCompletion()
	{
		if (justCompleted.Count > 0) {
			showing = justCompleted[0];
			justCompleted.RemoveAt(0);
			SyncChildren();
			return true;
		} else {
			showing = new KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>(null, UpgradeSpecialisation.Type.None);
			return false;
		}
	}
	
	public UpgradeAttributeState Attribute {
		get { return showing.Key; }
	}
	
	public UpgradeSpecialisation.Type Specialisation {
		get { return showing.Value; }
	}
	
	protected override void OnBecameActive()
	{
		base.OnBecameActive();
	}
	
	private void SyncChildren()
	{
		if(Attribute != null)
		{
			if(promptLabel != null)
			{
				// The prompt template depends on whether the attribute is training or a part; its
				// placeholders are then filled in.
				string key = string.Empty;
				if(Attribute.IsTraining)
				{
					key = "UPGRADECOMPLETEPOPUP_PROMPT_TRAINING";
				}
				else
				{
					key = "UPGRADECOMPLETEPOPUP_PROMPT_PART";
				}
				
				// The displayed level is 1-based: LevelForSpecialisation returning 2 shows level
				// 3.
				int levelNumber = Attribute.LevelForSpecialisation(Specialisation) + 1;
				promptLabel.text = StringDB.Get(key)
					.Replace("%ATTRIBUTE_NAME%", StringDB.Get(Attribute.Type.displayName))
					.Replace("%SPECIALISATION%", Attribute.TitleForSpecialisation(Specialisation))
					.Replace("%LEVEL_NUMBER%", levelNumber.ToString());
			}
			
			if(attributeImage != null)
			{
				attributeImage.mainTexture = Attribute.Type.ShortImage;
			}
		}
	}

	private void OnContinue()
	{
		// Stays open while the queue has entries, swapping in the next one.
		if(!PopNextCompletion())
		{
			frontEnd.DismissPopup();
		}
	}
}

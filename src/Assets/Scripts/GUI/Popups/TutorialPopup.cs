/*
 * Shows queued tutorial conversations one line at a time in a popup label. Each trigger builds a
 * Conversation from either every StringDB key sharing a prefix, sorted and translated when shown,
 * or from one already-translated line, then appends it to a queue. The popup is pushed only when
 * that queue was empty. The continue button steps through the front conversation, moves to the
 * next one, and closes the popup after the last, calling each finished conversation's completion
 * delegate. Trigger options can freeze Time.timeScale or pause the race simulator until the popup
 * closes.
 */
using System.Collections.Generic;

using UnityEngine;

public class TutorialPopup : BasicPopup {
	const string kPopupName = "TutorialPopup";

    public delegate void TutorialAcknowledgedDelegate();
	
	public UILabel label;
  public RaceSimulator raceSimulator;

  /// <summary>
  /// Holds ordered lines and a cursor; once currentLine passes the end, every line property returns
  /// null or false.
  /// </summary>
  private class Conversation {
    private List<string> lines = new List<string>();
    private TutorialAcknowledgedDelegate completionDelegate;
    private bool preTranslated;
    private int currentLine = 0;
    
    public Conversation(IList<string> _lines, TutorialAcknowledgedDelegate _completionDelegate, bool _preTranslated) {
      lines.AddRange(_lines);
      completionDelegate = _completionDelegate;
      preTranslated = _preTranslated;
    }
    
    private string CurrentLineKey {
      get {
        if (currentLine < lines.Count) {
          return lines[currentLine];
        }
        return null;
      }
    }
    
    public string CurrentLine {
      get {
        if (currentLine < lines.Count) {
          if (preTranslated) {
            return lines[currentLine];
          }
          return StringDB.Get(lines[currentLine]);
        }
        return null;
      }
    }
		
		/// <summary>
		/// Pre-translated text is not a key, so the suffix test is skipped for it; a key such as
		/// "INTRO_OWNER" gives true.
		/// </summary>
		public bool CurrentLineIsOwner {
			get {
				if (CurrentLineKey == null) return false;
				if (preTranslated) return false;
				return CurrentLineKey.EndsWith("_OWNER");
			}
		}
		
		
		public bool CurrentLineIsCrewChief {
			get {
				if (CurrentLineKey == null) return false;
				if (preTranslated) return false;
				return CurrentLineKey.EndsWith("_CREWCHIEF");
			}
		}
		
    /// <summary>
    /// Advances first, then reports whether a line remains: with three lines, the third call moves
    /// the cursor to 3 and returns false.
    /// </summary>
    public bool PopLine() {
      currentLine++;
      return currentLine < lines.Count;
    }
    
    public void CallCompletionDelegate() {
      if (completionDelegate != null) {
        completionDelegate();
      }
    }
  }
  
  private List<Conversation> conversations = new List<Conversation>();
  
	private bool shouldPauseGame = false;
  private bool shouldUnpauseSimulatorOnDismiss = false;
	/// <summary>
	/// Holds -1 until the first pause and is only written back when shouldPauseGame is set.
	/// </summary>
	private	float timeScaleBeforePause = -1;
	private TutorialAcknowledgedDelegate completionDelegate;
	
	public void TriggerWithLines(string linePrefix) {
		TriggerWithLines(linePrefix, OwnerCrewChiefPopup.TriggerOptions.None);
	}
	
	public void TriggerWithLines(string line_prefix, OwnerCrewChiefPopup.TriggerOptions options)
	{
		TriggerWithLines(line_prefix, null, options);
	} 
	
	public void TriggerWithLines(string line_prefix, TutorialAcknowledgedDelegate _completionDelegate, OwnerCrewChiefPopup.TriggerOptions options)
	{
		bool pauseWhileActive = (options & OwnerCrewChiefPopup.TriggerOptions.PauseWhileActive) == OwnerCrewChiefPopup.TriggerOptions.PauseWhileActive;
		bool forceBackdropUse = (options & OwnerCrewChiefPopup.TriggerOptions.ForceUseOfPopupBackdrop) == OwnerCrewChiefPopup.TriggerOptions.ForceUseOfPopupBackdrop;
    bool pauseSimulatorWhileTutorial = (options & OwnerCrewChiefPopup.TriggerOptions.PauseSimulatorWhileActive) == OwnerCrewChiefPopup.TriggerOptions.PauseSimulatorWhileActive;
    bool preTranslated = (options & OwnerCrewChiefPopup.TriggerOptions.PreTranslated) == OwnerCrewChiefPopup.TriggerOptions.PreTranslated;
		// The !shouldPauseGame guard keeps the first saved scale, so a second pausing trigger does
		// not record 0 and leave the game frozen after close.
		if (pauseWhileActive && !shouldPauseGame)
		{
			shouldPauseGame = true;
			timeScaleBeforePause = Time.timeScale;
			Time.timeScale = 0;
		}
    // Each such trigger overwrites the flag; if the simulator was already paused, closing leaves
    // it paused.
    if (pauseSimulatorWhileTutorial && raceSimulator != null)
    {
      if (!raceSimulator.Paused)
      {
        raceSimulator.TogglePausePlayback();
        shouldUnpauseSimulatorOnDismiss = true;
      }
      else
      {
        shouldUnpauseSimulatorOnDismiss = false;
      }
    }
    
    if (preTranslated) {
      TriggerWithPreTranslatedLine(line_prefix, _completionDelegate, forceBackdropUse);
    }
    else {
      TriggerWithLines(line_prefix, _completionDelegate, forceBackdropUse);	
    }
  }
  
  private void TriggerWithPreTranslatedLine(string line, TutorialAcknowledgedDelegate _completionDelegate, bool forceBackdropUse) {
    Conversation conversation = new Conversation(new string[] { line }, _completionDelegate, true);    
    TriggerConversation(conversation, forceBackdropUse);
  }
	
	private void TriggerWithLines(string linePrefix, TutorialAcknowledgedDelegate _completionDelegate, bool forceBackdropUse) {
    // Sorting makes the key names set the order, e.g. "_01" before "_02"; with no matches nothing
    // is queued and the completion delegate is never called.
    List<string> allLineKeys = StringDB.Instance.GetStringsWithPrefix(linePrefix);
    allLineKeys.Sort();

    if (allLineKeys.Count > 0) {
      Conversation conversation = new Conversation(allLineKeys, _completionDelegate, false);
      TriggerConversation(conversation, forceBackdropUse);
		} 
    else {
			DebugOut.LogError("Can't trigger conversation, no strings have prefix: " + linePrefix);
		}
	}
  
  private void TriggerConversation(Conversation conversation, bool forceBackdropUse) {
    // Only the first queued conversation pushes the popup; later ones wait behind it in the list.
    bool shouldPushPopup = (conversations.Count == 0);
    
    conversations.Add(conversation);
		
	if (shouldPushPopup) {
      frontEnd.PushPopup(this.name, forceBackdropUse);
    }
  }
	
	override protected void OnBecameActive() {
		base.OnBecameActive();
    
    // Reaching here with an empty queue closes the popup straight away, which also restores any
    // pause.
    if (CurrentLine != null) {
		  SyncChildren();
    }
    else {
      PopupClosing();
    }
	}
	
	/// <summary>
	/// Re-applies zero every frame while paused, overriding any other code that changes the time
	/// scale meanwhile.
	/// </summary>
	private void Update() {
		if (shouldPauseGame) {
			Time.timeScale = 0;
		}
	}
  
  private Conversation CurrentConversation {
    get {
      if (conversations.Count > 0) {
        return conversations[0];
      }
      return null;
    }
  }
  
  private string CurrentLine {
    get {
      if (CurrentConversation != null) {
        return CurrentConversation.CurrentLine;
      }
      return null;
    }
  }
	
	private void SyncChildren() {
		if (CurrentConversation.CurrentLine != null) {
			if (label != null) {
				label.text = CurrentConversation.CurrentLine;
			}
		}
	}
	
	private void OnContinueButtonClick() {
    if (CurrentConversation != null) {
      if (CurrentConversation.PopLine()) {
        SyncChildren();
      }
      else {
        // The conversation is removed before syncing or closing, and its delegate runs last; a
        // delegate that triggers a new conversation after the close finds an empty queue and
        // pushes the popup again.
        Conversation conversation = PopConversation();
        if (conversations.Count > 0) {
          SyncChildren();
        }
        else {
          PopupClosing();
        }
        conversation.CallCompletionDelegate();
      }
    }
	}
  
  private Conversation PopConversation() {
    if (conversations.Count > 0) {
      Conversation front = conversations[0];
      conversations.RemoveAt(0);
      return front;
    }
    return null;
  }
	
	private void PopupClosing () {
		if (shouldPauseGame) {
			Time.timeScale = timeScaleBeforePause;
			shouldPauseGame = false;
		}
		
		// Toggling is skipped when the simulator is not explicitly paused any more, so closing
		// does not pause it by accident.
		if (shouldUnpauseSimulatorOnDismiss && raceSimulator != null && raceSimulator.ExplicitlyPaused) {
			raceSimulator.TogglePausePlayback();
		}
		
		frontEnd.DismissPopup();
		return;
	}
	
	/// <summary>
	/// The as-cast yields null when no popup has this name or it is of another type.
	/// </summary>
	public static TutorialPopup FindInstance(FrontEnd frontEnd) {
		return frontEnd.FindPopup(kPopupName) as TutorialPopup;
	}
}

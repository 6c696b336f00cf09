/*
 * Shows queued lines of dialogue in a popup and switches between a crew chief panel and an owner
 * panel based on each line's key suffix. Each trigger builds a Conversation, either from every
 * string key sharing a prefix or from one literal line, and adds it to a queue. The first queued
 * conversation pushes the popup, and later ones wait behind it. Continue steps through lines,
 * drops finished conversations, closes the popup once the queue is empty and then calls the
 * finished conversation's delegate. Triggers can also freeze Time.timeScale and pause the race
 * simulator, and PopupClosing undoes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OwnerCrewChiefPopup : BasicPopup
{
    /// <summary>
    /// Each option is its own bit, so options combine, e.g. UseTapToContinue |
    /// PauseSimulatorWhileActive is 4 + 16 = 20.
    /// </summary>
    [Flags]
    public enum TriggerOptions
    {
        None = 0,
        PauseWhileActive = 1,
        ForceUseOfPopupBackdrop = 2,
        UseTapToContinue = 4,
        PreTranslated = 8,
        PauseSimulatorWhileActive = 16,
        ForceTutorial = 32
    };

    public delegate void TutorialAcknowledgedDelegate();

    /// <summary>
    /// Holds an ordered list of string keys, or one literal line when pre-translated, plus a cursor
    /// into it that only PopLine moves.
    /// </summary>
    class Conversation
    {
        TutorialAcknowledgedDelegate completionDelegate;
        bool preTranslated;
        int currentLine = 0;
        List<string> lines = new List<string>();

        public Conversation(IList<string> _lines, TutorialAcknowledgedDelegate _completionDelegate,
            bool _preTranslated)
        {
            lines.AddRange(_lines);
            completionDelegate = _completionDelegate;
            preTranslated = _preTranslated;
        }

        /// <summary>
        /// Raw key at the cursor, used only for speaker suffix checks; it is null once the cursor
        /// passes the end.
        /// </summary>
        private string CurrentLineKey
        {
            get
            {
                if (currentLine < lines.Count)
                {
                    return lines[currentLine];
                }

                return null;
            }
        }

        /// <summary>
        /// Looks the key up through StringDB.Get unless pre-translated, in which case the stored
        /// text is returned as is.
        /// </summary>
        public string CurrentLine
        {
            get
            {
                if (currentLine < lines.Count)
                {
                    if (preTranslated)
                    {
                        return lines[currentLine];
                    }
                    else
                    {
                        return StringDB.Get(lines[currentLine]);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// A pre-translated line has no key, so it matches neither speaker and both speaker panels
        /// are hidden.
        /// </summary>
        public bool CurrentLineIsOwner
        {
            get
            {
                if(CurrentLineKey == null)
                    return false;

                if(preTranslated)
                    return false;

                return CurrentLineKey.EndsWith("_OWNER");
            }
        }

        public bool CurrentLineIsCrewChief
        {
            get
            {
                if(CurrentLineKey == null)
                    return false;

                if(preTranslated)
                    return false;

                return CurrentLineKey.EndsWith("_CREWCHIEF");
            }
        }

        /// <summary>
        /// Advances first and then checks, so with three lines the calls move the cursor 0→1
        /// (true), 1→2 (true), 2→3 (false).
        /// </summary>
        public bool PopLine()
        {
            currentLine++;
            return currentLine < lines.Count; // true if still got lines
        }

        public void CallCompletionDelegate()
        {
            if (completionDelegate != null)
            {
                completionDelegate(); 
            }
        }
    }

    /// <summary>
    /// Index 0 is the conversation on screen; the rest wait in trigger order.
    /// </summary>
    private List<Conversation> conversations = new List<Conversation>();

    public UILabel label;
    public GameObject crewChiefPanel;
    public GameObject ownerPanel;
    public GameObject continueButtonPanel;
    public GameObject tapToContinuePanel;
    public RaceSimulator raceSimulator;

    /// <summary>
    /// Stays -1 until the first pausing trigger captures the real time scale.
    /// </summary>
    private float m_timeScaleBeforePause = -1;
    public bool m_shouldPauseGame = false;

    /// <summary>
    /// Set only when this popup did the pausing, so dismissal never resumes a simulator that
    /// something else paused.
    /// </summary>
    private bool shouldUnpauseSimulatorOnDismiss = false;
    private bool useTapToContinuePrompt = false;

    private TutorialAcknowledgedDelegate completionDelegate = null;

    public void TriggerWithLines(string linePrefix)
    {
        TriggerWithLines(linePrefix, TriggerOptions.None);
    }

    public void TriggerWithLines(string line_prefix, TriggerOptions options)
    {
        TriggerWithLines(line_prefix, null, options);
    }

    public void TriggerWithLines(string line_prefix, TutorialAcknowledgedDelegate _completionDelegate, TriggerOptions options)
    {
        bool shouldPause = ((options & TriggerOptions.PauseWhileActive) == TriggerOptions.PauseWhileActive);
        bool shouldForceUseOfPopupBackdrop = ((options & TriggerOptions.ForceUseOfPopupBackdrop) == TriggerOptions.ForceUseOfPopupBackdrop);
        // This is stored on the popup rather than the conversation, so the latest trigger's
        // setting applies to whatever line is shown next.
        useTapToContinuePrompt = ((options & TriggerOptions.UseTapToContinue) == TriggerOptions.UseTapToContinue);
        bool shouldPauseSimulator = ((options & TriggerOptions.PauseSimulatorWhileActive) == TriggerOptions.PauseSimulatorWhileActive);
        bool isPreTranslated = ((options & TriggerOptions.PreTranslated) == TriggerOptions.PreTranslated);

        if (shouldPause)
        {
            // Saving only while not yet paused stops a second pausing trigger from recording 0 as
            // the scale to restore.
            if (!m_shouldPauseGame)
            {
                m_timeScaleBeforePause = Time.timeScale;
            }
            m_shouldPauseGame = true;
            Time.timeScale = 0;
        }

        if (shouldPauseSimulator && raceSimulator != null)
        {
            if (!raceSimulator.Paused)
            {
                // only pause if the race simulator was not already paused
                raceSimulator.TogglePausePlayback();
                shouldUnpauseSimulatorOnDismiss = true;
            }
            else
            {
                // Every trigger with this option overwrites the flag, so the last such trigger
                // decides whether closing resumes the simulator.
                shouldUnpauseSimulatorOnDismiss = false;
            }
        }

        if (isPreTranslated)
        {
            // Here line_prefix is the literal text to display, not a key prefix.
            TriggerWithPreTranslatedLine(line_prefix, _completionDelegate, shouldForceUseOfPopupBackdrop);
        }
        else
        {           
            TriggerWithLines(line_prefix, _completionDelegate, shouldForceUseOfPopupBackdrop);
        }
    }

    private void TriggerWithPreTranslatedLine(string line, TutorialAcknowledgedDelegate _completionDelegate, bool forceBackdropUse)
    {
        var conversation = new Conversation(new List<string>(new string[] { line }), _completionDelegate, true);
        TriggerConversation(conversation, forceBackdropUse);
    }

    private void TriggerWithLines(string linePrefix, TutorialAcknowledgedDelegate _completionDelegate, bool forceBackdropUse)
    {
        var keys = StringDB.Instance.GetStringsWithPrefix(linePrefix);
        // The default string sort sets the display order, so a key ending "_10" comes before one
        // ending "_2".
        keys.Sort();

        if(keys.Count > 0)
        {
            var conversation = new Conversation(keys, _completionDelegate, false);
            TriggerConversation(conversation, forceBackdropUse);
        }
        else
        {
            // Nothing is queued, so the completion delegate for this trigger never runs.
            DebugOut.LogError("Can't trigger conversation, no strings have prefix: " + linePrefix);
        }
    }

    private void TriggerConversation(Conversation conversation, bool forceBackdropUse)
    {
        // Only the first queued conversation pushes the popup; later ones are shown in turn by
        // Continue while it stays up.
        bool shouldPushUi = conversations.Count == 0;

        conversations.Add(conversation);

        if (shouldPushUi)
        {
            frontEnd.PushPopup(name, forceBackdropUse);
        }
    }

    /// <summary>
    /// With nothing queued the popup closes at once, which also restores any saved time scale.
    /// </summary>
    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        string currentLine = CurrentLine;
        if (currentLine != null)
        {
            SyncChildren();
        }
        else
        {
            PopupClosing();
        }
    }

	/// <summary>
	/// Resetting the scale every frame keeps the game frozen even if other code changes
	/// Time.timeScale while the popup is up.
	/// </summary>
	void Update()
	{
		if( m_shouldPauseGame )
		{
			Time.timeScale = 0f;
		}
	}

    private Conversation CurrentConversation
    {
        get
        {
            if (conversations.Count > 0)
            {
                return conversations[0];
            }

            return null;
        }
    }

    private string CurrentLine
    {
        get
        {
            if (CurrentConversation != null)
            {
                return CurrentConversation.CurrentLine;
            }

            return null;
        }
    }

	/// <summary>
	/// Callers only call this while a conversation is queued, since CurrentConversation is
	/// dereferenced without a null check. The continue button and tap prompt are always shown
	/// opposite each other.
	/// </summary>
	private void SyncChildren()
    {
        if (CurrentConversation.CurrentLine != null)
        {
            if (crewChiefPanel != null)
            {
				bool isCrewChief = CurrentConversation.CurrentLineIsCrewChief;
                crewChiefPanel.SetActive(isCrewChief);
            }

            if (ownerPanel != null)
            {
				bool isOwner = CurrentConversation.CurrentLineIsOwner;
                ownerPanel.SetActive(isOwner);
            }

            if (label != null)
            {
                label.text = CurrentConversation.CurrentLine;
            }

            if (continueButtonPanel != null)
            {
                bool showContinue = !useTapToContinuePrompt;
                continueButtonPanel.SetActive(showContinue);
            }

            if (tapToContinuePanel != null)
            {
                bool showTapToContinue = useTapToContinuePrompt;
                tapToContinuePanel.SetActive(showTapToContinue);
            }
        }
    }

    /// <summary>
    /// When a conversation ends, the queue and panels are updated before its delegate runs, so the
    /// delegate sees the next conversation, or the closing call, already applied.
    /// </summary>
    private void Continue()
    {
        if (CurrentConversation != null)
        {
            if (CurrentConversation.PopLine())
            {
                // more lines to show
                SyncChildren();
            }
            else
            {
                // no more lines, dismiss the popup
                var conversation = PopConversation();

                if (conversations.Count > 0)
                {
                    SyncChildren();
                }
                else
                {
                    PopupClosing();
                }

                conversation.CallCompletionDelegate();
            }
        }
    }

    /// <summary>
    /// Removes from the front, so conversations finish in the order they were triggered; returns
    /// null on an empty queue.
    /// </summary>
    private Conversation PopConversation()
    {
        if (conversations.Count > 0)
        {
            var conversation = conversations[0];
            conversations.RemoveAt(0);
            return conversation;
        }

        return null;
    }

    private void PopupClosing()
    {
		if( m_shouldPauseGame )
		{
			// Restores the scale saved by the first pausing trigger.
			Time.timeScale = m_timeScaleBeforePause;
			m_shouldPauseGame = false;
		}

        // ExplicitlyPaused is checked because TogglePausePlayback flips the state, and calling it
        // on a running simulator would pause it instead.
        if (shouldUnpauseSimulatorOnDismiss && raceSimulator != null && raceSimulator.ExplicitlyPaused)
        {
            raceSimulator.TogglePausePlayback();
        }

        frontEnd.DismissPopup();
    }
} 

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RaceEventUI : MonoBehaviour
{
    #region Internal Classes
    
    public class DeltaTagSet
    {
        private Dictionary<Int32, Int32> deltas = new Dictionary<Int32, Int32>();
        private Dictionary<Int32, Single> timesTillExpiry = new Dictionary<Int32, Single>();

        public IDictionary<Int32, Int32> Deltas
        {
            get
            {
                return this.deltas;
            }
        }

        public Boolean Update(Single deltaTime)
        {
            var keys = new List<Int32>(this.timesTillExpiry.Keys);
            var tagsToRemove = new List<Int32>();

            foreach (var driverNumber in keys)
            {
                this.timesTillExpiry[driverNumber] -= deltaTime;
                if (this.timesTillExpiry[driverNumber] < 0)
                    tagsToRemove.Add(driverNumber);
            }

            foreach (var driverNumber in tagsToRemove)
            {
                this.deltas.Remove(driverNumber);
                this.timesTillExpiry.Remove(driverNumber);
            }

            return tagsToRemove.Count > 0;
        }

        public void AddDeltasToSet(IDictionary<Int32, Int32> newDeltas, Single timeout)
        {
            foreach (var driver in newDeltas.Keys)
            {
                if (!this.deltas.ContainsKey(driver))
                {
                    this.deltas.Add(driver, newDeltas[driver]);
                    this.timesTillExpiry.Add(driver, timeout);
                }
                else
                {
                    this.deltas[driver] = newDeltas[driver];
                    this.timesTillExpiry[driver] = Mathf.Max(timeout, this.timesTillExpiry[driver]);
                }
            }
        }

        public void ClearDeltaSet()
        {
            this.deltas.Clear();
            this.timesTillExpiry.Clear();
        }

        public void ReplaceDeltaSet(IDictionary<Int32, Int32> newDeltas, Single timeout)
        {
            this.ClearDeltaSet();
            this.AddDeltasToSet(newDeltas, timeout);
        }

        private String ExistingDrivers
        {
            get
            {
                var output = new List<String>();

                foreach (var driverNumber in this.deltas.Keys)
                {
                    output.Add(driverNumber.ToString());
                }

                return String.Join(";", output.ToArray());
            }
        }

        /// <summary>
        /// Deltas will only be added to this set if there are existing deltas for one or more of the drivers in question.
        /// Otherwise, the set will not be changed at all.
        /// </summary>
        public void PropagateDeltasIntoSet(IDictionary<Int32, Int32> newDeltas, Single timeout)
        {
            var overlapDetected = false;

            foreach (var driverNumber in newDeltas.Keys)
            {
                if (this.deltas.ContainsKey(driverNumber))
                {
                    overlapDetected = true;
                    break;
                }
            }

            if (overlapDetected)
                this.AddDeltasToSet(newDeltas, timeout);
        }
    }

    #endregion

    /// <summary>
    /// The race order object.
    /// </summary>
    public RaceOrder raceOrder;

    /// <summary>
    /// The standings list.
    /// </summary>
    public StandingsListControl driverListControl;

    /// <summary>
    /// Where event descriptions will be displayed.
    /// </summary>
    public UILabel eventTicker;

    /// <summary>
    /// The label that displays the current lap number.
    /// </summary>
    public UILabel lapCounter;

    /// <summary>
    /// The full-width stretcher used in the UI.
    /// </summary>
    public FullWidthUI centralPaneStretcher;

    /// <summary>
    /// The Color to use for the text when it's appearing on a light background, i.e. against the backdrop frame.
    /// </summary>
    public Color normalTextColour = ColourHelper.standardDark;

    /// <summary>
    /// An alternative colour to be used when presenting a particularly interesting line of text on the event ticker.
    /// </summary>
    public Color highlightTextColour = ColourHelper.standardRed;

    /// <summary>
    /// The Color to use for text against dark backdrops.
    /// </summary>
    public Color lightTextColour = ColourHelper.standardWhite;

    /// <summary>
    /// The default amount of time before deltas previously set are cleared from the list. Sometimes this needs to be customised.
    /// </summary>
    public Single defaultTagTimeout = 2.5f;

    /// <summary>
    /// The amount of time before deltas previously set from a big order change are cleared
    /// from the list. Sometimes what amount is desired is different for a very large order
    /// change.
    /// </summary>
    public Single orderChangeTagTimeout = 2.5f;

    /// <summary>
    /// The duration for deltas for a driver that's just had a text event happen to them
    /// </summary>
    public Single textEventTagTimeout = 2.5f;

    /// <summary>
    /// The duration of a tag-resetting order change if one drivers is still on-screen.
    /// </summary>
    public Single visibleOrderChangeDuration = 0.5f;

    /// <summary>
    /// The duration of a tag-resetting order change if none of the drivers are on-screen.
    /// </summary>
    public Single invisibleOrderChangeDuration = 0.3f;

    /// <summary>
    /// The amount of time that a text event is to last for unless another one comes along first.
    /// </summary>
    public Single textEventDuration = 1.5f;

    /// <summary>
    /// The minimum amount of time that a text event should last for.
    /// </summary>
    public Single textEventMinimumDisplayDuration = 5.0f;

    /// <summary>
    /// The amount of time after speech has been presented before it's deemed OK for
    /// another speech event to occur.
    /// </summary>
    public Single textEventSuppressionDuration = 7.0f;

    /// <summary>
    /// The default text size on the ticker. It will be changed if it can't fit in the available width.
    /// </summary>
    public Single defaultFontSize = 38.0f;

    /// <summary>
    /// The length of time since any text was shown.
    /// </summary>
    public Single timeSinceTextLastPresented = -1.0f;

    /// <summary>
    /// The set of driver to delta mappings current being shown.
    /// </summary>
    private DeltaTagSet deltaTags = new DeltaTagSet();

    /// <summary>
    /// Unity MonoBehaviour Awake event.
    /// </summary>
    void Awake()
    {
        if (this.raceOrder == null)
            throw new MissingReferenceException("raceOrder not defined on RaceEventUI");

        if (this.driverListControl == null)
            throw new MissingReferenceException("driverListControl not defined on RaceEventUI");

        if (this.eventTicker == null)
            throw new MissingReferenceException("eventTicker not defined on RaceEventUI");

        if (this.lapCounter == null)
            throw new MissingReferenceException("lapCounter not defined on RaceEventUI");

        this.driverListControl.driverManager = this.raceOrder.driverManager;
        this.driverListControl.SetDriverProperties(this.deltaTags.Deltas);
    }

    /// <summary>
    /// Unity MonoBehaviour Update event.
    /// </summary>
    void Update()
    {
        // Update the delta timeouts.
        if (this.deltaTags.Update(Time.deltaTime))
            this.UpdateDriverList();

        // Keep track of the time since the text was last changed.
        if (this.timeSinceTextLastPresented >= 0.0f)
            this.timeSinceTextLastPresented += Time.deltaTime;

        // Keep the width of the event ticker in line with the width of the central pane.
        if (this.centralPaneStretcher != null)
        {
            Int32 newWidth = Mathf.RoundToInt(this.centralPaneStretcher.ActualPaneWidth);
            if (this.eventTicker.lineWidth != newWidth)
                this.eventTicker.lineWidth = newWidth;
        }
    }

    /// <summary>
    /// Determines whether the display delay has elapsed since any text was presented.
    /// </summary>
    /// <param name="delay">The delay to compare.</param>
    /// <returns>
    /// <c>true</c> if enough time has passed; otherwise <c>false</c>.
    /// </returns>
    public Boolean HasPresentationDelayElapsed(Single delay)
    {
        if (this.timeSinceTextLastPresented < 0.0f)
            return true;

        return this.timeSinceTextLastPresented > delay;
    }

    /// <summary>
    /// Gets a value indicating whether the UI is currently displaying anything.
    /// </summary>
    public Boolean CurrentlyDisplayingSomething
    {
        get
        {
            return this.eventTicker != null && !String.IsNullOrEmpty(this.eventTicker.text);
        }
    }

    /// <summary>
    /// Presents some text about a race event.
    /// </summary>
    /// <param name="description">The text to present.</param>
    public void PresentText(String description, Boolean highlight)
    {
        this.PresentText(description, highlight, darkBackdrop: false);
    }

    /// <summary>
    /// Presents some text about a race event.
    /// </summary>
    /// <param name="description">The text to present.</param>
    /// <param name="highlight">Whether the new text should be highlighted or not.</param>
    /// <param name="darkBackdrop">Whether the new text should use the light colour for when
    /// it appears over a dark background.</param>
    public void PresentText(String description, Boolean highlight, Boolean darkBackdrop)
    {
        if (this.eventTicker != null && description != String.Empty)
        {
            var fontSize = this.defaultFontSize;

            // See if we can shrink the font size of the label down to fit the display. Set some limits on 
            // the size of the label we'll consider as too large to fit, but there's not much rendering space.
            var printedWidth = this.eventTicker.font.CalculatePrintedSize(description, false, UIFont.SymbolStyle.None).x;
            var tooBigRatio = 2;

            if (this.eventTicker.lineWidth > 0)
            {
                while ((fontSize * printedWidth) >= (this.eventTicker.lineWidth * tooBigRatio) * 0.9f)
                {
                    fontSize -= 0.5f;
                }
            }

            if (!Mathf.Approximately(fontSize, this.eventTicker.transform.localScale.x))
                this.eventTicker.transform.localScale = new Vector3(fontSize, fontSize, 1.0f);

            this.eventTicker.text = description;

            if (highlight)
                this.eventTicker.color = this.highlightTextColour;
            else if (darkBackdrop)
                this.eventTicker.color = this.lightTextColour;
            else
                this.eventTicker.color = this.normalTextColour;

            // Record the time at which the text was presented.
            if (description.Length > 0)
                this.timeSinceTextLastPresented = 0.0f;
            else
                this.timeSinceTextLastPresented = -1.0f;
        }
    }

    /// <summary>
    /// Clears any text being presented.
    /// </summary>
    public void ClearText()
    {
        if (this.eventTicker != null)
            this.eventTicker.text = String.Empty;
    }

    /// <summary>
    /// Updates the lap number.
    /// </summary>
    /// <param name="currentLap">The lap number.</param>
    public void UpdateLapNumber(Int32 currentLap)
    {
        if (this.lapCounter != null)
            this.lapCounter.text = (currentLap + 1).ToString();
    }

    /// <summary>
    /// Changes the focus of the view.
    /// </summary>
    /// <param name="focusPlacing"></param>
    public void ChangeFocus(Int32 focusPlacing)
    {
        if (!this.driverListControl.FocusLocked)
            this.driverListControl.CenterPlacing(focusPlacing, 0.5f);
    }

    /// <summary>
    /// Refresh the driver list.
    /// </summary>
    public void UpdateDriverList()
    {
        this.driverListControl.latchedDriver = this.raceOrder.CurrentDriver;

        this.driverListControl.RefreshItems();
        this.driverListControl.SyncChildren();
    }

    /// <summary>
    /// Shows / hides the position list.
    /// </summary>
    /// <param name="show">Whether to show or hide.</param>
    public void ShowControls(Boolean show)
    {
        if (this.gameObject.GetComponent<UIPanel>() != null)
            this.gameObject.GetComponent<UIPanel>().enabled = show;
        else
            DebugOut.LogWarning(String.Format("Couldn't find the UIPanel that's supposed to be on {0} to disable the race event controls",
                DebugUIHelper.ScenePath(this.gameObject)));
    }

    /// <summary>
    /// Determines whether an event is still visible or not.
    /// </summary>
    /// <param name="raceEvent">The race event to test.</param>
    /// <returns><c>true</c> if it's visible, otherwise <c>false</c>.</returns>
    public Boolean EventIsVisible(RaceEvent raceEvent)
    {
        foreach (var carDetails in raceEvent.Cars)
        {
            if (this.driverListControl.IsVisible(carDetails.driver))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether any of the drivers with deltas are visible.
    /// </summary>
    public Boolean AnyDriverWithDeltasAreVisible(IDictionary<Int32, Int32> deltas)
    {
        foreach (var driverNumber in deltas.Keys)
        {
            if (this.driverListControl.IsDriverVisibleByNumber(driverNumber, true))
                return true;
        }

        return false;
    }

    #region Properties

    /// <summary>
    /// Gets the delta tags that will currently display.
    /// </summary>
    public DeltaTagSet DeltaTags
    {
        get
        {
            return this.deltaTags;
        }
    }

    /// <summary>
    /// Gets a list of all other drivers wholly or partially visible atop the Race Order display.
    /// </summary>
    public IList<DriverState> VisibleDrivers
    {
        get
        {
            return this.driverListControl.VisibleDrivers;
        }
    }

    #endregion
}

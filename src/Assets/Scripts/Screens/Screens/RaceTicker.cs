/*
 * Scrolls a horizontal ticker of drivers in race order and shows the lap progress and the player's
 * place. RecacheDriverOrder copies the order. Each driver's entry width is measured from the font
 * and cached lazily, together with the total width. Update advances a scroll offset, wraps it, and
 * lays a fixed pool of RaceTickerPlace controls over the entries that overlap the visible window.
 * The clipping panel's width tracks the backdrop width minus the occluding panes.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class RaceTicker : MonoBehaviour 
{
    public UILabel currentPlaceLabel;
    public UILabel driverCountLabel;
    public UILabel progressLabel;
    public UISlicedSprite progressBackdrop;
    
    public UIPanel clippingPanel;
    public Transform placeListContainer;
    
    public UIPanel backgroundPanel;
    public UIFont driverNameFont;
    
    public RaceTickerPlace[] placeControls;
    
    public float controlSpacingX = 15;
    public float driverNameFontSize = 26;    
    
    /// <summary>
    /// The scroll speed, in units per second, added to offset each frame.
    /// </summary>
    public float animationRate = 90.0f;    
    
    /// <summary>
    /// offset is the requested scroll position. leftEdge is the position last laid out, so the
    /// controls are repositioned only when the two differ.
    /// </summary>
    public float offset;
    private float leftEdge;
    
    // need to hook up the occlusion to the anchors of the slicedsprite
    // but leave the data values where they are as relative to the root transform
    // so we accomodate that in ptoSpace control width
    public UISprite backdrop;
    public UISprite[] occludingPanes;
    
    private List<DriverState> driverOrder = new List<DriverState>();
    /// <summary>
    /// Null means stale; the cache is rebuilt on the next width lookup, which also resets
    /// fullWidth.
    /// </summary>
    private System.Collections.Generic.Dictionary<DriverState, float> placeControlWidths;
    private float fullWidth = 0;
    
    // Use this for initialization
    void Start () 
    {
    
    }
    
    // Update is called once per frame
    void Update () 
    {
        // The offset wraps within [-half panel, fullWidth - half panel]. For example, a panel 400
        // wide and entries totalling 1000 give a range of -200 to 800: passing 800 jumps to -200,
        // and dropping below -200 (negative rate) jumps to 800.
        offset += animationRate * Time.deltaTime;
        
        var halfWidth = PanelWidth/2.0f;
        
        var minX = -halfWidth;
        var maxX = fullWidth - halfWidth;
        
        if (offset < minX)
        {
            offset = maxX;
        }
        
        if (offset > maxX)
        {
            offset = minX;
        }
        
        if (!Mathf.Approximately(offset, leftEdge))
        {
            leftEdge = offset;
            UpdateScrollingTicker();
        }
        
        UpdateClippingPanel();
    }
    
    /// <summary>
    /// The visible width is the backdrop's x scale minus each occluding pane's x scale. With no
    /// backdrop it starts from 0 and can go negative.
    /// </summary>
    float PanelWidth 
    {
        get 
        { 
            float width = 0.0f;
            
            if (backdrop != null)
            {
                width = backdrop.transform.localScale.x; 
            }
            
            foreach(UISprite pane in occludingPanes)
                width -= pane.transform.localScale.x;
            
            return width;
        }
    }
    
    void UpdateClippingPanel()
    {
        if (clippingPanel != null)
        {
            float x = PanelWidth;
            float currentX = clippingPanel.clipRange.z;
            
            if (!Mathf.Approximately(x, currentX))
            {
                // Only the clip width (z) changes. The container is moved left by half the width
                // so that its local x 0 sits at the clip area's left edge, where
                // UpdateScrollingTicker measures positions from.
                clippingPanel.clipRange = new Vector4(clippingPanel.clipRange.x, clippingPanel.clipRange.y, x, clippingPanel.clipRange.w);
                
                if (placeListContainer != null)
                {
                    placeListContainer.localPosition = new Vector3(-(x/2.0f), placeListContainer.localPosition.y, placeListContainer.localPosition.z);
                }
            }
        }    
    }

    public void ClearPlaceControlWidthCache()
    {
        this.placeControlWidths = null;
    }

    /// <summary>
    /// Widths and their total are computed in one pass over the current order. A driver appearing
    /// twice would make Dictionary.Add throw.
    /// </summary>
    void BuildPlaceControlWidthCache()
    {
        this.fullWidth = 0;
        this.placeControlWidths = new Dictionary<DriverState, float>();
        
        foreach (var driver in driverOrder)
        {
            var width = PlaceControlWidth(driver);
            this.placeControlWidths.Add(driver, width);
            this.fullWidth += width;
        }
    }

    float CachedPlaceControlWidth(DriverState driver)
    {
        if (this.placeControlWidths == null)
        {
            BuildPlaceControlWidthCache();
        }

        if (this.placeControlWidths.ContainsKey(driver))
        {
            return this.placeControlWidths[driver];
        }
        else
        {
            // A driver missing from the cache, for example after the order changed while the cache
            // was kept, contributes zero width.
            DebugOut.LogWarning(string.Format("Couldn't find place control width for {0}", driver.DisplayName));
            return 0;
        }
    }
    
    float PlaceControlWidth(DriverState driver)
    {
        // The printed size is scaled by the font size, then a fixed 50 for the place label and the
        // spacing are added. For example, a printed width of 4 at size 26 gives 104 + 50 + 15 =
        // 169.
        var nameSize = driverNameFont.CalculatePrintedSize(driver.DisplayName, false, UIFont.SymbolStyle.None);
        var driverNameWidth = driverNameFontSize * nameSize.x;
        var placeLabelWidth = 50;
        return driverNameWidth + placeLabelWidth + controlSpacingX;
    }
    
    float LeftEdgeForPlacing(int placing)
    {
        float leftEdge = 0;
        // Sums the widths of the entries ahead of the given placing, capped at the driver count.
        // Placing 0 gives 0.
        for(int i = 0, N = Mathf.Min(placing, driverOrder.Count); i < N; i++)
        {
            var driver = driverOrder[i];
            var width = CachedPlaceControlWidth(driver);
            leftEdge += width;
        }
        return  leftEdge;
    }
    
    /// <summary>
    /// Only the target offset is set. Update lays out the entries from there and keeps scrolling.
    /// </summary>
    public void MakeVisible(int placing)
    {
        offset = LeftEdgeForPlacing(placing);
    }
    
    /// <summary>
    /// The width cache is not cleared here; if it already exists, it and fullWidth keep their old
    /// values until ClearPlaceControlWidthCache is called.
    /// </summary>
    public void RecacheDriverOrder(RaceOrder raceOrder)
    {
        driverOrder.Clear();
        driverOrder.AddRange(raceOrder.order);
    }

    public void SyncPlayerPositionAndRaceProgress(RaceOrder raceOrder, int currentLap, int lapCount, bool underCaution)
    {
        SyncLapDisplay(currentLap, lapCount, underCaution);
        SyncPlayerPosition(raceOrder.PlayerPosition, raceOrder.DriverCount);
    }
    
    /// <summary>
    /// Walks the order while accumulating each entry's left position. Entries that overlap
    /// [leftEdge, leftEdge + width] take the next pooled control, positioned relative to leftEdge.
    /// The walk stops once past the right edge, and leftover controls are hidden.
    /// </summary>
    void UpdateScrollingTicker()
    {
        int placeControlIndex = 0;
        
        float left = 0.0f;
        float width = PanelWidth;
        
        for(int placing = 0; placing < driverOrder.Count; placing++)
        {
            var driver = driverOrder[placing];
            
            var controlWidth = CachedPlaceControlWidth(driver);
            
            // For example, with leftEdge 100 and width 400, an entry at left 0 and width 169
            // overlaps, so it is placed at local x -100 and partly clipped.
            if (left + controlWidth >= leftEdge && left < (leftEdge + width))
            {
                float localLeft = left - leftEdge;
                
                var i = placeControlIndex;
                
                if (i >= placeControls.Length)
                {
                    DebugOut.LogWarning("Not enough place controls to populate race ticker");
                    break;
                }
                
                ++placeControlIndex;
                
                var control = placeControls[i];
                control.SetVisible(true);
                control.SetPlacingAndDriver(placing, driver);
                control.transform.localPosition = new Vector3(localLeft, 0, 0);
            
            }
            
            left += controlWidth;

            if ((left - leftEdge) > width)
            {
                break;
            }
        }
        
        for(int i = placeControlIndex; i < placeControls.Length; ++i)
        {
            placeControls[i].SetVisible(false);
        }
            
    }
    
    void SyncLapDisplay(int currentLap, int lapCount, bool underCaution)
    {
        if(progressLabel != null)
        {
            string text = StringDB.Get("RACETICKER_PROGRESS");
            // The lap is shown one-based and clamped to 0..lapCount. With 10 laps, currentLap -1
            // shows 0, 9 shows 10, and 12 still shows 10.
            text = text.Replace("%CURRENTLAP%", ((currentLap < 0) ? 0 : ((currentLap+1) > lapCount) ? lapCount : (currentLap+1)).ToString());
            text = text.Replace("%TOTALLAPS%", lapCount.ToString());
            
            progressLabel.text = text;
            progressLabel.color = (underCaution ? ColourHelper.standardDark : ColourHelper.standardWhite);
        }
        
        if(progressBackdrop != null)
        {
            // The yellow bar marks a caution period; the red bar is used otherwise.
            progressBackdrop.spriteName = (underCaution ? "BAR_YELLOW_ANGLED" : "BAR_RED_ANGLED");
        }
    }
    
    void SyncPlayerPosition(int playerPosition, int driverCount)
    {
        if(currentPlaceLabel != null)
        {
            // A negative position shows a dash; otherwise the zero-based position is shown
            // one-based.
            if (playerPosition < 0)
            {
                currentPlaceLabel.text = "-";
            } 
            else
            {
                currentPlaceLabel.text = (playerPosition + 1).ToString();
            }
        }
        
        if(driverCountLabel != null)
        {
            driverCountLabel.text = string.Format("/{0}", driverCount);
        }
    }
}

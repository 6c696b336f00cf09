/*
 * Lays out the children of a grid as fixed-width panes inside a clipping panel. When they don't
 * all fit, it pages between them with a position tween and left/right tap controls. Update watches
 * the width from FullWidthUI and, on a change, resizes the clip and picks either scrolling mode or
 * a static mode that centres every pane. currentPane is the shared state: SnapToPane and
 * AnimateToPane change it, then OnPaneChange sends focus messages to the panes, notifies the
 * observer and relocks the tap controls.
 */
using UnityEngine;

// Emulates a swiping scrolling pane that is a fixed fraction of an overall width
// This can scroll multiple items of width
public class FixedWidthScrollPane : MonoBehaviour
{
   public int currentPane;
   
   public float paneWidth = 100;
   public UIGrid paneGrid;
   public TweenPosition scrollContainer;
   public GameObject observer;
   // The name of the message to send to the observer when the current pane changes
   public string onPaneChangeMessage;
   public FullWidthUI fullWidthUI;
   public UIPanel clippingPanel;
   public ScrollerTapControl leftTapControl;
   public ScrollerTapControl rightTapControl;
   public Color tapEnabledTint = Color.white;
   public Color tapDisabledTint = Color.grey;
   
   /// <summary>
   /// Null until the first width is seen, so the first Update always applies a width.
   /// </summary>
   private float? cachedWidth = null;
   
   private void Update() {
      if (fullWidthUI != null) {
         // Recalculate the width after we resize 
         float width = fullWidthUI.ActualPaneWidth;
         if (!cachedWidth.HasValue || !Mathf.Approximately(cachedWidth.Value, width)) {
            UpdateWidthTo(width);
         }
      }
   }
   
   private void UpdateWidthTo(float width) {
      cachedWidth = width;
      if (clippingPanel != null) {
         // Only the clip width changes. It must be set before VisiblePaneLimit is read below,
         // since that limit is derived from it.
         clippingPanel.clipRange = new Vector4(clippingPanel.clipRange.x, clippingPanel.clipRange.y, width, clippingPanel.clipRange.w);
         
         if (PaneCount > VisiblePaneLimit) {
            // Center panels on screen - we need to adjust any paged controls to include this width
            float extraWidthPerSide = (width - paneWidth) / 2;
            if (leftTapControl != null) {
               leftTapControl.gameObject.SetActive(true);
               leftTapControl.SetWidth(extraWidthPerSide);
            }
            if (rightTapControl != null) {
               rightTapControl.gameObject.SetActive(true);
               rightTapControl.SetWidth(extraWidthPerSide);
            }
            
            clippingPanel.clipping = UIDrawCall.Clipping.SoftClip;

            for (int i = 0; i < PaneCount; i++) {
               bool hasFocus = (i == currentPane);
               NotifyPaneOfFocusChange(i, hasFocus);
            }
         } else {
            // All panes fit on screen, so hide the tap controls and give every pane focus
            if (leftTapControl != null) {
               leftTapControl.gameObject.SetActive(false);
            }
            if (rightTapControl != null) {
               rightTapControl.gameObject.SetActive(false);
            }
            clippingPanel.clipping = UIDrawCall.Clipping.None;

            // In static mode every pane keeps focus, so OnPaneChange skips focus messages.
            for (int i = 0; i < PaneCount; i++) {
               bool hasFocus = true;
               NotifyPaneOfFocusChange(i, hasFocus);
            }

            // Centre scroll position for both fixed scroll pos and scroll pos (so we can't scroll)
            float fullPaneWidth = (PaneCount - 1) * paneWidth;
            scrollContainer.from = scrollContainer.to = scrollContainer.transform.localPosition = new Vector3(-fullPaneWidth / 2f, 0, 0);
            scrollContainer.enabled = false;
         }
      }
   }
   
   public GameObject CurrentPaneObject {
      get {
         if (currentPane >= 0 && currentPane < paneGrid.transform.childCount) {
            return paneGrid.transform.GetChild(currentPane).gameObject;
         }
         return null;
      }
   }
   
   private float ScrollPositionForPane(int index) {
      // Moving the container left by whole panes brings pane index to the origin, e.g. index 2
      // with width 100 gives -200.
      return -index * paneWidth;
   }
   
   public void SnapToPane(int index) {
      // In static mode the panes are centred and cannot move, so snapping is ignored and
      // currentPane stays unchanged.
      if (PaneCount <= VisiblePaneLimit) {
         return;
      }

      int oldPane = currentPane;
      
      // Setting from and to to the same target means the tween holds this position even if it is
      // re-enabled.
      scrollContainer.from = scrollContainer.to = scrollContainer.transform.localPosition = new Vector3(ScrollPositionForPane(index), 0, 0);
      scrollContainer.enabled = false;
      
      currentPane = index;
      
      OnPaneChange(oldPane, currentPane);
   }

   private void OnPaneChange(int oldPane, int newPane)
   {
      if (PaneCount > VisiblePaneLimit) {
         NotifyPaneOfFocusChange(oldPane, false);
         NotifyPaneOfFocusChange(newPane, true);
      }
      NotifyObserverOfPaneChange();

      UpdateTapButtons();
   }

   public void AnimateToPane(int index) {
      int oldPane = currentPane;

      scrollContainer.enabled = true;
      scrollContainer.from = scrollContainer.transform.localPosition;
      scrollContainer.to = new Vector3(ScrollPositionForPane(index), 0, 0);
      scrollContainer.Reset();
      scrollContainer.Play(true);
      
      // currentPane becomes the target at once, before the tween finishes.
      currentPane = index;

      OnPaneChange(oldPane, currentPane);
   }
   
   private void NotifyObserverOfPaneChange()
   {
      if (observer != null && !string.IsNullOrEmpty(onPaneChangeMessage))
      {
         observer.SendMessage(onPaneChangeMessage);
      }
   }
   
   private GameObject PaneObject(int index) {
      if (index >= 0 && index < paneGrid.transform.childCount) {
         return paneGrid.transform.GetChild(index).gameObject;
      }
      return null;
   }
   
   private void NotifyPaneOfFocusChange(int index, bool hasFocus) {
      GameObject pane = PaneObject(index);
      if (pane != null) {
         if (hasFocus) {
            // DontRequireReceiver skips panes without focus handlers silently. An index outside
            // the grid logs an error instead.
            pane.SendMessage("OnPaneFocusGained", SendMessageOptions.DontRequireReceiver);
         } else {
            pane.SendMessage("OnPaneFocusLost", SendMessageOptions.DontRequireReceiver);
         }
      } else {
         Debug.LogError(string.Format("Pane {0} not found", index));
      }
   }
   
   private int VisiblePaneLimit {
      get {
         if (clippingPanel != null) {
            float width = clippingPanel.clipRange.z;
            // Counts whole panes in the clip width, e.g. 320 / 100 floors to 3. Without a clipping
            // panel it is 0, so any panes at all count as more than fit.
            return Mathf.FloorToInt(width / paneWidth);
         }
         return 0;
      }
   }
   
   private int PaneCount {
      get {
         return paneGrid.transform.childCount;
      }
   }
   
   private void Start() {
      SyncChildren();
   }
   
   private void SyncChildren() {
      if (Mathf.Clamp(currentPane, 0, PaneCount) != currentPane) {
         SnapToPane(currentPane);
      }

      if (paneGrid != null) {
         // The grid spacing must equal paneWidth for ScrollPositionForPane and the centring offset
         // to line up with the panes.
         paneGrid.cellWidth = paneWidth;
         paneGrid.Reposition();
      }

      UpdateTapButtons();
   }
   
   private void UpdateTapButtons() {
      if (leftTapControl != null) leftTapControl.SetLocked(!CanScrollLeft);
      if (rightTapControl != null) rightTapControl.SetLocked(!CanScrollRight);
   }
   
   private bool CanScrollLeft {
      get {
         return (currentPane - 1 >= 0);
      }
   }
   
   private bool CanScrollRight {
      get {
         return (currentPane + 1 < PaneCount);
      }
   }
   
   private void OnScrollRightClicked() {
      // At either end a click plays the error sound instead of moving.
      if (CanScrollRight) {
         AnimateToPane(currentPane + 1);
      } else {
         AudioController.PlayEvent("SFX_ERROR");
      }
   }
   
   private void OnScrollLeftClicked() {
      if (CanScrollLeft) {
         AnimateToPane(currentPane - 1);
      } else {
         AudioController.PlayEvent("SFX_ERROR");
      }
   }
}

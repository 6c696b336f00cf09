/*
 * Arrow tap area for a scroller. Its icon shows a locked or unlocked sprite, and its collider
 * width can be resized along x.
 */
using UnityEngine;

public class ScrollerTapControl : MonoBehaviour
{
   public string lockedSprite = "GREY_SCROLL_ARROW";
   public string unlockedSprite = "scroll_arrows";
   public bool locked = false;
   public UISprite tapIcon;
   public BoxCollider tapCollider;
   
   private float width = -1;
   
   private void Awake() {
      if (tapCollider != null) {
         // Caches the collider's x scale so SetWidth can skip unchanged widths. Without a collider
         // it stays -1.
         width = tapCollider.transform.localScale.x;
      }
      
      SyncLockState();
   }
   
   public void SyncChildren() {
      SyncLockState();
   }
   
   public void SetWidth(float _width) {
      if (tapCollider != null && !Mathf.Approximately(width, _width)) {
         tapCollider.transform.localScale = new Vector3(_width, tapCollider.transform.localScale.y, tapCollider.transform.localScale.z);
         width = _width;
      }
   }
   
   public void SetLocked(bool _locked) {
      // Only re-syncs on a real change. Awake has already applied the initial state.
      if (_locked != locked) {
         locked = _locked;
         SyncLockState();
      }
   }
   
   private void SyncLockState() {
      if (tapIcon != null) {
         tapIcon.spriteName = locked ? lockedSprite : unlockedSprite;
      } else {
         Debug.LogError(string.Format("No tapIcon defined for {0}", DebugUIHelper.ScenePath(this)));
      }
   }
}

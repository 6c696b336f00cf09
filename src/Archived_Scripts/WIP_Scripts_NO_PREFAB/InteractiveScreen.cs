using UnityEngine;

// Screen that can be interactive or non-interactive -- has an array of cameras to enable or disable as well, so things like built in colliders will react
public class InteractiveScreen : MonoBehaviour
{
   public bool IsInteractive { get; private set; }
   public UICamera[] cameras;
   
   private void Awake() {
      // Cameras are untouched here; they keep their inspector state until EnableInteraction
      // actually changes the flag.
      IsInteractive = true;
   }
   
   // Change whether or not this screen can be interacted with (includes camera touches as well)
   public void EnableInteraction(bool enable) {
      // Only a change of state touches the cameras. Every cameras entry must be non-null.
      if (IsInteractive != enable) {
         IsInteractive = enable;
         foreach (UICamera cam in cameras) {
            cam.enabled = enable;
         }
      }
   }
}

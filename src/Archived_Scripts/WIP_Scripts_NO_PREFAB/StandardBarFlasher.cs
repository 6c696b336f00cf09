/*
 * Alternates a StandardBar between onType and offType each period while enabled. It counts whole
 * periods of elapsed time and uses their parity to pick the type. SetFlashing starts on onType
 * with a zero timer, and stopping leaves the bar on onType.
 */
using UnityEngine;

public class StandardBarFlasher : MonoBehaviour
{
   public StandardBar bar;
   public StandardBar.Type onType;
   public StandardBar.Type offType;
   
   public float period = 0.5f;
   
   private float timer = 0;

   public void DisableAndReset()
   {
      if (enabled)
      {
         SetToState(true);
         enabled = false;
      }
   }

   public void EnableAndReset()
   {
      if (!enabled)
      {
         SetToState(true);
         enabled = true;
         timer = 0;
      }
   }
   
   public void SetFlashing(bool _flashing)
   {
      if (_flashing) EnableAndReset();
      else DisableAndReset();
   }
   
   private void Update()
   {
      if (period > 0)
      {
         int oldTick = Mathf.FloorToInt(timer/period);
         timer += Time.deltaTime;
         int currentTick = Mathf.FloorToInt(timer/period);

         if (oldTick != currentTick)
         {
            bool state = (currentTick % 2 == 0);
            SetToState(state);
         }
      }
   }
   
   private void SetToState(bool isOn)
   {
      if (bar != null)
      {
         bar.type = isOn ? onType : offType;
         // The bar must re-sync after each type change for its sprites and labels to update.
         bar.SyncChildren();
      }
   }
}

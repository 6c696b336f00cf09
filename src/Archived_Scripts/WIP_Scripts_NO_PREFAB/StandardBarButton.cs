/*
 * Swaps a StandardBar between normal, hover and pressed types in response to NGUI hover and press
 * callbacks. On enable it picks hover or normal depending on whether UICamera reports this object
 * highlighted.
 */
using System;
using UnityEngine;

// Buttons change the colour of StandardBars based on various interactions (Normal, Hover and Pressed)
public class StandardBarButton : MonoBehaviour
{
   public StandardBar target;
   public StandardBar.Type normalType;
   public StandardBar.Type hoverType;
   public StandardBar.Type pressedType;

   void OnEnable() {
      SyncChildren();
   }

   void Start() {
      if (target == null)
         target = GetComponentInChildren<StandardBar>();
   }
   
   public void SyncChildren() {
      if (target != null)
      {
         target.type = UICamera.IsHighlighted(gameObject) ? hoverType : normalType;
         target.SyncChildren();
      }
   }

   void OnHover(bool isOver)
   {
      if (enabled && target != null)
      {
         target.type = isOver ? hoverType : normalType;
         target.SyncChildren();
      }
   }
   
   void OnPress(bool pressed)
   {
      if (enabled && target != null)
      {
         // Releasing always returns to normalType, even while the pointer is still over the
         // button.
         target.type = pressed ? pressedType : normalType;
         target.SyncChildren();
      }
   }
}

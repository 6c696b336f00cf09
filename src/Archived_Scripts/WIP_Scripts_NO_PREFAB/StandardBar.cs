/*
 * Recolours a set of sprites and labels to one of several named bar styles. Each Type maps to a
 * sprite name and a label colour through two switch lookups. The static SetLabelsAndSpritesToType
 * applies them to any collections, so scripts such as StandardBarButton and StandardBarFlasher can
 * change type and call SyncChildren.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Bar which can be changed between various standard colours
public class StandardBar : MonoBehaviour
{
   public enum Type
   {
      Black,
      Red,
      Purple,
      White,
      Blue,
      Green,
      Yellow,
      Grey,
      MidGrey
   }
   
   public UISprite[] sprites;
   public UILabel[] labels;
   public Type type = Type.White;
   
   // Get the sprite name to use for this bar colour change 
   public static string SpriteNameForType(Type type) {
      switch (type) {
         case Type.Black:
            return "statusbar_bar1b";
         case Type.Red:
            return "BAR_RED";
         case Type.Purple:
            return "BAR_PURPLE";
         case Type.White:
            return "BAR_WHITE";
         case Type.Blue:
            return "BAR_BLUE";
         case Type.Green:
            return "BAR_GREEN";
         case Type.Yellow:
            return "BAR_YELLOW";
         case Type.Grey:
            return "BAR_GREY";
         case Type.MidGrey:
            return "BAR_MIDGREY";
      }
      
      // Reached only for a value outside the declared members, e.g. an integer cast to Type.
      // Callers then get an empty sprite name.
      DebugOut.LogError("Unknown StandardBar.Type: " + type);
      return string.Empty;
   }

   // Get the label colour to use for this bar colour change 
   public static Color LabelColourForType(Type type) {
      switch (type) {
         case Type.Black:
            return Color.white;
         case Type.Red:
            return Color.white;
         case Type.Purple:
            return Color.white;
         case Type.White:
            return Color.black;
         case Type.Blue:
            return Color.white;
         case Type.Green:
            return Color.white;
         case Type.Yellow:
            return Color.black;
         case Type.Grey:
            return Color.grey;
         case Type.MidGrey:
            return Color.black;
      }
      
      // Same fallback as for sprites, with white as the colour.
      DebugOut.LogError("Unknown StandardBar.Type: " + type);
      return Color.white;
   }
   
   /// <summary>
   /// The context menu entry lets the bar be re-synced from the editor after changing type.
   /// </summary>
   [ContextMenu("SyncChildren")]
   public void SyncChildren() {
      SetLabelsAndSpritesToType(sprites, labels, type);
   }

   public static void SetLabelsAndSpritesToType(IEnumerable<UISprite> sprites, IEnumerable<UILabel> labels, Type type) {
      if (sprites != null) {
         string standardSpriteName = SpriteNameForType(type);
         foreach (UISprite sprite in sprites) {
            // Only mismatched items are touched, so re-syncing a bar that already matches records
            // no undo step and marks nothing dirty.
            if (!sprite.spriteName.Equals(standardSpriteName)) {
               // Recording before the change and marking dirty after it lets an editor sync be
               // undone and saved.
               EditorHelper.RecordObject(sprite, "StandardBar.SyncChildren");
               sprite.spriteName = standardSpriteName;
               EditorHelper.SetDirty(sprite);
            }
         }
      }
      
      if (labels != null) {
         Color standardLabelColour = LabelColourForType(type);
         foreach (UILabel label in labels) {
            // Color equality compares every channel, alpha included.
            if (!label.color.Equals(standardLabelColour)) {
               EditorHelper.RecordObject(label, "StandardBar.SyncChildren");
               label.color = standardLabelColour;
               EditorHelper.SetDirty(label);
            }
         }
      }
   }
}

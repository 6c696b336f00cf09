/*
 * Shows a placing as a number plus a suffix. It fills whichever of the number label, the
 * upper-cased suffix label and the suffix sprite are assigned, all derived from position by
 * PositionFormatter.
 */
using System.Resources;
using UnityEngine;

public class PositionDisplayHelper : MonoBehaviour
{
   public int position;
   public UILabel positionNumberLabel;
   public UISprite positionSuffix;
   public UILabel positionSuffixLabel;
   
   [ContextMenu("Sync Children")]
   public void SyncChildren()
   {
      if (positionNumberLabel != null)
         positionNumberLabel.text = PositionFormatter.SimplePlacing(position);

      if (positionSuffixLabel != null)
         positionSuffixLabel.text = PositionFormatter.SuffixForPlacing(position).ToUpper();

      if (positionSuffix != null)
         positionSuffix.spriteName = PositionFormatter.SuffixSpriteNameForPlacing(position);
   }
}

/*
 * Draws one attribute's level for one specialisation as a row of five segments, each a fill sprite
 * with a border sprite. Relayout, run from the editor context menu, positions and sizes the
 * segment transforms, and SyncChildren reads the level and chooses which segments are filled,
 * marked as the next level, or hidden. Both methods pass each object to EditorHelper.RecordObject
 * before changing it and to EditorHelper.SetDirty afterwards.
 */
using UnityEngine;

public class DevelopmentBar : MonoBehaviour
{
    public UpgradeAttributeState attribute;
    public UpgradeSpecialisation.Type specialisation;
    /// <summary>
    /// Parallel to borders: Relayout reads borders[i] for every index of segments, so borders needs
    /// at least as many entries.
    /// </summary>
    public UISprite[] segments;
    public UISprite[] borders;
    public bool showNextLevel;
    
    public float horizontalMargin = 4.0f;
    public float verticalMargin = 5.0f;   
    /// <summary>
    /// Spacing is 2 units less than segmentWidth, so with the defaults neighbouring borders overlap
    /// by 2 units.
    /// </summary>
    public float segmentSpacing = 37.0f;
    public float segmentWidth = 39.0f;
    public float segmentHeight = 24.0f;
    
    [ContextMenu("Relayout")]
    private void Relayout()
    {
        int expectedSegments = ExpectedNumberOfSegments;
        // With 5 segments halfCount is floor(2.5) = 2, so positions run -2 to 2 and x is -74, -37,
        // 0, 37, 74, centring the row on the parent's origin.
        int halfCount = Mathf.FloorToInt(expectedSegments/2.0f);
        
        for (int i = 0; i < segments.Length; i ++)
        {
            int position = i - halfCount;
            float x = position * segmentSpacing;
            
            UISprite fill = segments[i];
            UISprite border = borders[i];
            EditorHelper.RecordObject(fill.transform.parent, "DevelopmentBar.Relayout");
            EditorHelper.RecordObject(fill.transform, "DevelopmentBar.Relayout");
            EditorHelper.RecordObject(border.transform, "DevelopmentBar.Relayout");

            // Position goes on the fill's parent, while sizes go on the fill and border transforms
            // themselves.
            fill.transform.parent.localPosition = new Vector3(x, 0.0f, 0.0f);
            // The fill is inset by the margins on both sides: with the defaults it is 39 - 8 = 31
            // wide and 24 - 10 = 14 high inside a 39 by 24 border.
            fill.transform.localScale = new Vector3(segmentWidth - horizontalMargin*2, segmentHeight - verticalMargin*2, 1.0f);
            border.transform.localScale = new Vector3(segmentWidth, segmentHeight, 1.0f);

            EditorHelper.SetDirty(fill.transform.parent);
            EditorHelper.SetDirty(fill.transform);
            EditorHelper.SetDirty(border.transform);
        }
    }
    
    private int ExpectedNumberOfSegments
    {
        get { return 5; }
    }
    
    private float FullWidth
    {
        get { return ExpectedNumberOfSegments*segmentSpacing; }
    }
    
    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        // Does nothing when no attribute is bound or the specialisation is None.
        if (attribute != null &&
            specialisation != UpgradeSpecialisation.Type.None)
        {
            // The segment array must hold exactly five entries, or this throws before any sprite
            // is changed.
            if (segments.Length != ExpectedNumberOfSegments)
            {
                throw new MissingReferenceException(string.Format("Incorrect number of segments (have {0}, need {1})", segments.Length, ExpectedNumberOfSegments));
            }

            int currentLevel = attribute.LevelForSpecialisation(specialisation);

            string filled = ProgressBar.SpriteForBarType(ProgressBar.BarType.Red);
            string next = ProgressBar.SpriteForBarType(ProgressBar.BarType.Yellow);
            for (int i = 0; i < segments.Length; i++)
            {
                EditorHelper.RecordObject(segments[i], "DevelopmentBar.SyncChildren");
                segments[i].color = Color.white;
                // Level L fills segments 0 to L, so level 2 fills three segments and, with
                // showNextLevel, segment 3 gets the yellow sprite while segment 4 is hidden. A
                // level of -1 fills none and marks segment 0 as next.
                if(i <= currentLevel)
                {
                    segments[i].spriteName = filled;
                    segments[i].enabled = true;
                }
                else if(showNextLevel && i == currentLevel+1)
                {
                    segments[i].spriteName = next;
                    segments[i].enabled = true;
                }
                else
                {
                    segments[i].enabled = false;
                }
                EditorHelper.SetDirty(segments[i]);
            }
        }
    }
}

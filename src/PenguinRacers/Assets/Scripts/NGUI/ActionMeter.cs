/*
 * Draws a segmented rev meter along an arc. Each block's sprite is chosen from where the block
 * sits against the current level and a target window. SetTargetAreaAndSize turns a centre and a
 * block count into minimumRange..maximumRange, and SetCurrentLevel only stores the level. The
 * blocks are repainted on Start, on the Sync Children menu, or on the next Update after
 * MarkAsDirty. Callers therefore set the level and target, then mark the meter dirty. revArc must
 * be assigned before Start, because the repaint walks revArc.items without a check.
 */
using UnityEngine;

public class ActionMeter : MonoBehaviour
{
    public ArrangeAlongArc revArc;

    /// <summary>
    /// Centre of the target window, as a fraction of the whole meter (0..1).
    /// </summary>
    private float m_target;
    /// <summary>
    /// Width of the target window in blocks, not in level units.
    /// </summary>
    private int m_numBlocks;
    public float minimumRange;
    public float maximumRange;
    private float currentLevel;
    public  bool m_drawTargetRange;
    /// <summary>
    /// Not read or written by the code shown here.
    /// </summary>
    public float timeInTargetArea;
    public float holdTimeInTargetArea;

    private bool dirty;

    void Start()
    {
        SyncChildren();
    }

    /// <summary>
    /// Returns the first UISprite found under the arc item at index, or null when no arc is set.
    /// </summary>
    UISprite RevBlockSprite(int index)
    {
        if (revArc != null)
        {
            return revArc.items[index].GetComponentInChildren<UISprite>();
        }
        return null;
    }

    /// <summary>
    /// Only raises a flag; the repaint happens on the next Update, so several changes in one frame
    /// cost one repaint.
    /// </summary>
    public void MarkAsDirty()
    {
        dirty = true;
    }

    /// <summary>
    /// Share of the 0..1 range taken by one block; with 10 arc items each block covers 0.1.
    /// </summary>
    float BlockSize
    {
        get { return 1f / revArc.items.Length; }
    }

    float BottomOfBlock(int blockIndex)
    {
        return blockIndex * BlockSize;
    }

    float TopOfBlock(int blockIndex)
    {
        return (blockIndex + 1) * BlockSize;
    }

    /// <summary>
    /// Needs revArc set, since BlockSize reads it. Example with 10 items: target 0.5 and 2 blocks
    /// give overlap 0.1*2*0.5 = 0.1, so the range is 0.4..0.6. Does not repaint; call MarkAsDirty
    /// after it.
    /// </summary>
    public void SetTargetAreaAndSize(float targetArea, int numberBlocks)
    {
        m_numBlocks = numberBlocks;
        m_target = targetArea;
        float overlap = BlockSize * m_numBlocks * 0.5f;
        minimumRange = m_target - overlap;
        maximumRange = m_target + overlap;
    }

    /// <summary>
    /// Stores the level only; the blocks keep their old look until a repaint.
    /// </summary>
    public void SetCurrentLevel(float level)
    {
        currentLevel = level;
    }

    void Refresh()
    {
        SyncChildren();
        dirty = false;
    }

    void Update()
    {
        if (dirty)
        {
            Refresh();
        }
    }

    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        SyncRevBlocks();
    }

    void SyncRevBlocks()
    {
        for (int i = 0; i < revArc.items.Length; i++)
        {
            float bottomOfBlock = BottomOfBlock(i);
            float topOfBlock = TopOfBlock(i);

            // Does not depend on i, so it is the same for every block in one pass.
            bool inTargetRange = currentLevel >= minimumRange && currentLevel <= maximumRange;
            // The test is strict, so a block whose bottom equals minimumRange is outside. With a
            // 0.4..0.6 window and 0.1 blocks, only the block at 0.5 counts.
            bool inTargetBar = bottomOfBlock > minimumRange && bottomOfBlock < maximumRange;
            bool topBarInRange = topOfBlock > currentLevel && bottomOfBlock < currentLevel;

            bool barisPlayerIdeal = false;
            if (inTargetRange)
            {
                barisPlayerIdeal = true;
            }

            // Blocks that start below the level are lit; the rest are drawn as unlit.
            bool currentBar = bottomOfBlock < currentLevel;
            bool overRedZone = topOfBlock > maximumRange;

            UISprite sprite = RevBlockSprite(i);

            // Lit blocks are checked in this order: the block holding the level, then target
            // blocks, then blocks above maximumRange (red), then the rest (blue). Example: level
            // 0.55 with 0.1 blocks makes block 5 white and blocks 0-4 blue.
            if (currentBar)
            {
                if(topBarInRange)
                {
                    sprite.spriteName = "block_white";
                }
                else if (inTargetBar)
                {
                    if (barisPlayerIdeal)
                    {
                        sprite.spriteName = "block_green";
                    }
                    else
                    {
                        sprite.spriteName = "block_white";
                        sprite.color = new Color(0, 255, 0, 255);
                    }
                }
                else if (overRedZone)
                {
                    sprite.spriteName = "block_red";
                }
                else
                {
                    sprite.spriteName = "block_blue";
                }
            }
            else
            {
                if (inTargetBar && m_drawTargetRange)
                {
                    if (barisPlayerIdeal)
                    {
                        sprite.spriteName = "block_green";
                    }
                    else
                    {
                        sprite.spriteName = "block_white";
                        sprite.color = new Color(0, 255, 0, 255);
                    }
                }
                else
                {
                    sprite.spriteName = "block_dark";
                }
            }

            // Resets the tint to white for every block except target blocks while the level is
            // outside the window, so only those keep the tint set above.
            if (!inTargetBar || barisPlayerIdeal)
            {
                sprite.color = new Color(1, 1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Fixed bounds exposed to callers; nothing in this class clamps to them.
    /// </summary>
    public float MinTargetLevel
    {
        get { return 0.1f; }
    }

    public float MaxTargetLevel
    {
        get { return 0.9f; }
    }
}

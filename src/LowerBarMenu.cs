/*
 * Builds a centred row of buttons as children of this object from a list of item specifications.
 * Setup discards the previous items, orders the new ones as left item, contents, then right item,
 * creates one child button per specification and then spaces them out. The items list holds the
 * current row, and GetItemByID looks in it so callers can reach an item later, for example to set
 * its badge.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The menu bar along the bottom of the race shop: a left item (next race), the screen's own items, the settings item
/// and an optional right item. Each item is a button named after its title key; tapping an enabled item sends its
/// message to its target. Items can carry a badge ("!", a count) to draw the player's attention.
/// </summary>
public class LowerBarMenu : MonoBehaviour
{
    public class ItemSpecification
    {
        public int id;
        public string titleKey;
        public string iconSprite;
        public GameObject target;
        public string message;
        public bool enabled;

        public ItemSpecification(int _id, string _titleKey, string _iconSprite, GameObject _target, string _message, bool _enabled)
        {
            id = _id;
            titleKey = _titleKey;
            iconSprite = _iconSprite;
            target = _target;
            message = _message;
            enabled = _enabled;
        }
    }

    public class Item
    {
        public ItemSpecification specification;
        public MenuButton2 button;
        public GameObject badge;
        public UILabel badgeLabel;

        /// <summary>
        /// Reads through the specification, which CreateItem sets on every item it builds.
        /// </summary>
        public int ID { get { return specification.id; } }

        /// <summary>
        /// Null or empty text hides the badge. The label text is only written when the badge is
        /// shown, so hiding it leaves the old text in place.
        /// </summary>
        public void EnableBadge(string badgeText)
        {
            bool show = !string.IsNullOrEmpty(badgeText);

            if (badge != null)
            {
                badge.SetActive(show);
            }

            if (badgeLabel != null && show)
            {
                badgeLabel.mPreLocalised = true;
                badgeLabel.text = badgeText;
            }
        }
    }

    public int itemWidth = 150;
    public float itemSpacing = 10.0f;
    public int depth = 1;

    private List<Item> items = new List<Item>();

    /// <summary>
    /// Each call rebuilds the whole row from scratch. A null left item, contents list or right item
    /// is simply left out of the row.
    /// </summary>
    public void Setup(ItemSpecification leftItem, IList<ItemSpecification> contents, ItemSpecification rightItem)
    {
        ClearItems();

        List<ItemSpecification> specifications = new List<ItemSpecification>();
        if (leftItem != null)
        {
            specifications.Add(leftItem);
        }

        if (contents != null)
        {
            specifications.AddRange(contents);
        }

        if (rightItem != null)
        {
            specifications.Add(rightItem);
        }

        foreach (ItemSpecification specification in specifications)
        {
            items.Add(CreateItem(specification));
        }

        Relayout();
    }

    /// <summary>
    /// Scans the current row in order, so with duplicate ids the first match wins. It returns null
    /// when no item has the id, including after ClearItems.
    /// </summary>
    public Item GetItemByID(int id)
    {
        foreach (Item item in items)
        {
            if (item.ID == id)
            {
                return item;
            }
        }

        return null;
    }

    private Item CreateItem(ItemSpecification specification)
    {
        Item item = new Item();
        item.specification = specification;

        // Duplicate title keys give sibling objects with the same name.
        GameObject itemObject = new GameObject(specification.titleKey);
        itemObject.transform.parent = transform;
        itemObject.transform.localPosition = Vector3.zero;
        itemObject.transform.localScale = Vector3.one;

        MenuButton2 button = itemObject.AddComponent<MenuButton2>();
        button.labelText = specification.titleKey;
        button.width = itemWidth;
        button.depth = depth;
        // A disabled item is still built and shown, only locked.
        button.locked = !specification.enabled;
        button.target = specification.target;
        // A disabled item does nothing when tapped but the locked sound
        button.functionName = specification.enabled ? specification.message : null;

        button.backdrop = itemObject.AddComponent<UISlicedSprite>();
        itemObject.AddComponent<BoxCollider>();
        itemObject.AddComponent<UIButtonMessage>();

        GameObject labelObject = new GameObject("Label");
        labelObject.transform.parent = itemObject.transform;
        button.label = labelObject.AddComponent<UILabel>();

        GameObject iconObject = new GameObject("Icon");
        iconObject.transform.parent = itemObject.transform;
        button.icon = iconObject.AddComponent<UISprite>();
        button.icon.spriteName = specification.iconSprite;

        item.badge = new GameObject("Badge");
        item.badge.transform.parent = itemObject.transform;
        item.badgeLabel = item.badge.AddComponent<UILabel>();
        // Every badge starts hidden until EnableBadge is given some text.
        item.badge.SetActive(false);

        item.button = button;
        // Called after the backdrop, label and icon are all assigned, so it sees every child.
        button.SyncChildren();

        return item;
    }

    private void ClearItems()
    {
        foreach (Item item in items)
        {
            if (item.button != null)
            {
                // Destroy only takes effect at the end of the frame, so deactivating first hides
                // the old button and stops its taps straight away.
                item.button.gameObject.SetActive(false);
                Destroy(item.button.gameObject);
            }
        }

        items.Clear();
    }

    private void Relayout()
    {
        // With itemWidth 150 and itemSpacing 10, step is 160, and three items land at x = -160, 0
        // and 160, centred on this object.
        float step = itemWidth + itemSpacing;
        // With no items this gives 0.5 * step, but the loop below never runs.
        float x = -0.5f * step * (items.Count - 1);

        foreach (Item item in items)
        {
            item.button.transform.localPosition = new Vector3(x, 0.0f, 0.0f);
            x += step;
        }
    }
}

/*
 * Models a bundle of items that has a bucks cost and an icon, parsed from a compact text spec and
 * applied to a player's profile and play state. Packs are separated by ';', and each pack is
 * "icon/cost=items". Items are separated by ',', and each item is "typeNumber:quantity". A
 * malformed pack or item is logged with Debug.LogError and dropped, while the rest of the list
 * still parses. The pack also yields analytics dictionaries, display text with embedded icons, and
 * a copy where lucky-dip items become a chosen type. Items have no setters once built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class RewardPack
{
	/// <summary>
	/// Set only by the spec parser.
	/// </summary>
	public int CostInBucks { get; private set; }

	public string PackIcon { get; private set; }

    private List<Item> contents = new List<Item>();

	public IList<Item> Contents
	{
		get
		{
			return contents;
		}
	}

	/// <summary>
	/// Returns the first item of the given type, or null if there is none. CreditsInPack therefore
	/// ignores any later credits items.
	/// </summary>
	public Item FindItemWithType(Item.ItemType itemType)
	{
		foreach (var item in Contents)
		{
			if (item.Type == itemType)
			{
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Private, so packs come only from parsing or from PackWithLuckyDipChosen.
	/// </summary>
	private RewardPack()
	{
	}

    public static RewardPack ParsePackFromSpecification(string value)
    {
        var result = new RewardPack();

        // "gold/50=5:10000,4:3" yields icon "gold", cost 50, 10000 credits and 3 rewinds. Fields
        // after the second '/' are ignored.
        String[] fields = value.Split('/');
        if (fields.Length < 2)
        {
            Debug.LogError("Bad pack definition: " + value);
            return null;
        }
        result.PackIcon = fields[0];
        // The part after the icon must split into exactly two pieces on '=', with an integer cost
        // first.
        fields = fields[1].Split('=');
		
        int cost;
        if (fields.Length == 2 && int.TryParse(fields[0], out cost))
        {
            result.CostInBucks = cost;
            // Bad items are dropped one by one, and the pack is kept even if none survive.
            // "icon/10=" logs one item error and returns a pack with no contents.
            result.contents.AddRange(Item.ParseItemListFromString(fields[1]));
        }
        else
        {
            Debug.LogError("Bad pack definition: " + value);
            return null;
        }
		
        return result;
    }
    
    public override string ToString()
    {
        return string.Format("[RewardPack: CostInBucks={0}, PackIcon={1}, Contents=[{2}]]", CostInBucks, PackIcon, string.Join(";", contents.ConvertAll(x => x.ToString()).ToArray()));
    }
    
    public static IList<RewardPack> ParsePackListFromString(string value)
    {
        var result = new List<RewardPack>();
		
        // An empty string or a trailing ';' produces an empty spec, which logs an error and adds
        // nothing.
        String[] fields = value.Split(';');
        foreach (var item in fields)
        {
            RewardPack rewardPack = ParsePackFromSpecification(item);
			
            if (rewardPack != null)
            {
                result.Add(rewardPack);
            }
        }
		
        return result;
    }
	
	public void Apply(UserProfile userProfile, IPlayState playState)
	{
        // Items are applied in list order, and each one dispatches on its own type.
        foreach (var item in Contents)
        {
            item.Apply(userProfile, playState);
        }
	}

    public Dictionary<string, object> ContentsForAnalytics()
    {
        // Credits are reported as virtual currency of type GRIND and bucks as PREMIUM. Every other
        // type is added as a PREMIUM item named after its enum member, with Value as the quantity.
        deltaDNA.DDProductSet productSet = new deltaDNA.DDProductSet();
        foreach (var item in Contents)
        {
            if(item.Type == Item.ItemType.Credits)
            {
                productSet.AddVirtualCurrency("credits", "GRIND", item.Value);
            }
            else if(item.Type == Item.ItemType.Bucks)
            {
                productSet.AddVirtualCurrency("credits", "PREMIUM", item.Value);
            }
            else
            {
                productSet.AddItem(item.Type.ToString(), "PREMIUM", item.Value);
            }
        }
        return productSet.GetAsDict();
    }

    /// <summary>
    /// Null when the pack has no credits item, which keeps that case separate from a credits item
    /// worth 0.
    /// </summary>
    public int? CreditsInPack
    {
        get
        {
            Item credits = FindItemWithType(Item.ItemType.Credits);
            if(credits != null)
            {
                return credits.Value;
            }
            else
            {
                return null;
            }
        }
    }

    public IList<Item> NonCreditsItems
    {
        get
        {
            // FindAll builds a new list, so changing the result does not alter the pack.
            return contents.FindAll(item => item.Type != Item.ItemType.Credits);
        }
    }

    public string DescriptionWithIcons
    {
        get
        {
            StringBuilder sb = new StringBuilder();
            foreach(Item item in contents)
            {
                if(sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(item.DescriptionWithIcons);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Builds a new pack from the original's items, replacing each LuckyDipBoost with an item of
    /// chosenType with the same quantity. Other item objects are reused as they are, and the
    /// original pack is not modified.
    /// </summary>
    public static RewardPack PackWithLuckyDipChosen(RewardPack original, Item.ItemType chosenType)
    {
        RewardPack newPack = new RewardPack();

        foreach (var item in original.Contents)
        {
            if (item.Type == Item.ItemType.LuckyDipBoost)
            {
                newPack.contents.Add(new Item(chosenType, item.Value));
            }
            else
            {
                newPack.contents.Add(item);
            }
        }

        return newPack;
    }

    public class Item
    {
        public Item(ItemType _itemType, int _value)
        {
            itemType = _itemType;
            value = _value;
        }

        /// <summary>
        /// These numbers are the type codes in item specs; renumbering them changes what existing
        /// spec strings mean.
        /// </summary>
        public enum ItemType
        {
            RefuelBoost = 0,
            TiresBoost = 1,
            RepairBoost = 2,
            Energy = 3,
            Rewinds = 4,
            Credits = 5,
            Bucks = 6,
            LuckyDipBoost = 7
        };

        private ItemType itemType;
        public ItemType Type
        {
            get
            {
                return itemType;
            }
        }

        private int value;
        public int Value
        {
            get
            {
                return value;
            }
        }

        public override string ToString()
        {
            // Value is printed before type, as in "[3 * Rewinds]".
            return string.Format("[{1} * {0}]", Type, Value);
        }

        public string DescriptionWithIcons
        {
            get
            {
                // Credits use "n0" digit grouping with no "x". LuckyDipBoost and any undefined
                // numeric type have no case and give an empty string.
                switch (itemType)
                {
                    case ItemType.RefuelBoost:
                        return string.Format("{0} x{1}", 
                            StringDB.Get("EMBEDDED_SUPER_REFUEL_ICON"), Value);

                    case ItemType.RepairBoost:
                        return string.Format("{0} x{1}", 
                            StringDB.Get("EMBEDDED_SUPER_REPAIR_ICON"), Value);

                    case ItemType.TiresBoost:
                        return string.Format("{0} x{1}",
                            StringDB.Get("EMBEDDED_SUPER_TIRES_ICON"), Value);

                    case ItemType.Energy:
                        return string.Format("{0} x{1}",
                            StringDB.Get("EMBEDDED_ENERGY_ICON"), Value);

                    case ItemType.Rewinds:
                        return string.Format("{0} x{1}",
                            StringDB.Get("EMBEDDED_REWINDS_ICON"), Value);

                    case ItemType.Credits:
                        return string.Format("{0} {1}",
                            StringDB.Get("EMBEDDED_CREDITS_ICON"), Value.ToString("n0"));

                    case ItemType.Bucks:
                        return string.Format("{0} x{1}",
                            StringDB.Get("EMBEDDED_BUCKS_ICON"), Value);
                }
                return string.Empty;
            }
        }

        public static Item ParsePackItemFromString(string value)
        {
            String[] fields = value.Split(':');
            
            int itemType, qty;
            // The cast at the next step does not check the range, so "9:1" yields an ItemType with
            // value 9, which Apply, DescriptionWithIcons and IconForItemType all skip.
            if (fields.Length == 2 && int.TryParse(fields[0], out itemType) && int.TryParse(fields[1], out qty))
            {
                return new Item((ItemType)itemType, qty);
            }
            else
            {
                Debug.LogError("Bad reward pack item specification: " + value);
                return null;
            }
        }

        public static IList<Item> ParseItemListFromString(string value)
        {
            var result = new List<Item>();

            String[] fields = value.Split(',');
            foreach (var item in fields)
            {
                Item packItem = ParsePackItemFromString(item);

                if (packItem != null)
                {
                    result.Add(packItem);
                }
            }

            return result;
        }

        public void Apply(UserProfile userProfile, IPlayState playState)
        {
            // LuckyDipBoost has no case, so applying it grants nothing until
            // PackWithLuckyDipChosen has replaced it with a concrete type.
            switch(itemType)
            {
                case ItemType.RefuelBoost:
                    playState.AddConsumableBoostsForAttribute(UpgradeAttributeType.TrainingRefuel, value);
                    break;

                case ItemType.RepairBoost:
                    playState.AddConsumableBoostsForAttribute(UpgradeAttributeType.TrainingRepair, value);
                    break;

                case ItemType.TiresBoost:
                    playState.AddConsumableBoostsForAttribute(UpgradeAttributeType.TrainingTires, value);
                    break;

                case ItemType.Energy:
                    userProfile.PurchaseEnergy(value);
                    break;

                case ItemType.Rewinds:
                    userProfile.AddBoughtRewinds(value);
                    break;

                case ItemType.Credits:
                    playState.AddCredits(value);
                    break;

                case ItemType.Bucks:
                    userProfile.AddBucks(value);
                    break;
            }
        }

        public static string IconForItemType(Item.ItemType itemType)
        {
            // Returns the icon asset name for a type; LuckyDipBoost and undefined values give an
            // empty string.
            switch (itemType)
            {
                case ItemType.RefuelBoost:
                    return "icon_super_fuel";

                case ItemType.RepairBoost:
                    return "icon_super_chassis";

                case ItemType.TiresBoost:
                    return "icon_super_tires";

                case ItemType.Energy:
                    return "energy-icon-yellow";

                case ItemType.Rewinds:
                    return "rewind-icon-purple";

                case ItemType.Credits:
                    return "credits-icon-green";

                case ItemType.Bucks:
                    return "bucks-icon-blue";
            }
            return string.Empty;
        }
    }
}

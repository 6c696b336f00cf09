/*
 * Offers three boosts (refuel, repair and tires), one per LuckyDipOption, and reports the chosen
 * boost type to the callback given to Show. The order of the boost list decides which option gets
 * which boost. The list is reshuffled each time the popup closes, so the first showing uses the
 * declared order and later showings use the shuffled one.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class LuckyDipBoostPopup : BasicPopup
{
    private const string kPopupName = "LuckyDipBoostPopup";
    public delegate void OnLuckyDipBoostChosen(RewardPack.Item.ItemType boostType);

    public LuckyDipOption[] options;
    public UIGrid grid;

    private OnLuckyDipBoostChosen onChosen;

    private List<RewardPack.Item.ItemType> boosts = new List<RewardPack.Item.ItemType>()
    {
        RewardPack.Item.ItemType.RefuelBoost,
        RewardPack.Item.ItemType.RepairBoost,
        RewardPack.Item.ItemType.TiresBoost
    };

    public static LuckyDipBoostPopup FindInstance(FrontEnd frontEnd)
    {
        return frontEnd.FindPopup(kPopupName) as LuckyDipBoostPopup;
    }

    public void Show(OnLuckyDipBoostChosen _onChosen)
    {
        onChosen = _onChosen;
        frontEnd.PushPopup(kPopupName);
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        SyncChildren();
    }

    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();

        // The seed depends only on the day of year; for example, day 40 gives 91. The shuffle
        // starts from the already shuffled list, so the order also depends on how many times the
        // popup has closed.
        UnityEngine.Random.seed = DateTime.Now.DayOfYear + 51;
        ListRandomiser.Shuffle(boosts);

        foreach(var option in options)
        {
            option.Unload();
        }
    }

    private void SyncChildren()
    {
        // Exactly one option per boost is required; on a mismatch the options are left as they
        // were.
        if (options.Length != boosts.Count)
        {
            Debug.LogError("Wrong number of LuckyDipOptions in options");
            return;
        }

        for (int i = 0; i < options.Length; i++)
        {
            var item = options[i];
            item.Setup(boosts[i], new LuckyDipOption.LuckyDipSelectedDelegate(OnOptionSelected));
        }
    }

    private void OnOptionSelected(LuckyDipOption option)
    {
        DismissSelf();

        if (onChosen != null)
        {
            onChosen(option.OptionType);
        }
    }
}

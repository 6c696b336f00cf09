using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The car models of the three manufacturers and the sponsors a car can carry. Each sponsor is a child object
/// carrying SponsorDetails; the object's name is the sponsor's id.
/// </summary>
public class CarPrefabManager : MonoBehaviour
{
    public GameObject chevyPrefab;
    public GameObject fordPrefab;
    public GameObject toyotaPrefab;

    public IEnumerable<SponsorDetails> Sponsors
    {
        get { return IterationTools.FindInChildren<SponsorDetails>(gameObject); }
    }

    public SponsorDetails FindSponsor(string sponsorName)
    {
        if (string.IsNullOrEmpty(sponsorName))
        {
            return null;
        }

        foreach (SponsorDetails sponsor in Sponsors)
        {
            if (sponsor.name == sponsorName)
            {
                return sponsor;
            }
        }

        return null;
    }

    public GameObject PrefabForManufacturer(Car.Manufacturer manufacturer)
    {
        switch (manufacturer)
        {
            case Car.Manufacturer.Ford:
                return fordPrefab;
            case Car.Manufacturer.Toyota:
                return toyotaPrefab;
            case Car.Manufacturer.Chevy:
                return chevyPrefab;
            default:
                return null;
        }
    }

    private static void ParseInt(string value, ref int field)
    {
        int result;
        if (int.TryParse(value, out result))
        {
            field = result;
        }
    }

    /// <summary>
    /// Updates the sponsors from the server's skins data:
    ///   id,displayName,bucksCost,creditsCost,perRaceBonus,top10Bonus,negotiationTimeInDays,visibleByDefault/...
    /// one record a sponsor, separated by '/'; id is the name of the sponsor's object, visibleByDefault is 1 or 0.
    /// A field left empty keeps the sponsor's value; records of sponsors not in the game are skipped.
    /// </summary>
    public void ParseSponsorDetails(string data)
    {
        if (data == null || data == string.Empty)
        {
            return;
        }

        string[] sponsorSets = data.Split('/');
        foreach (string sponsorSet in sponsorSets)
        {
            string[] values = sponsorSet.Split(',');
            if (values.Length < 8)
            {
                DebugOut.LogWarning(string.Format("Bad sponsor data: {0}", sponsorSet));
                continue;
            }

            SponsorDetails sponsor = FindSponsor(values[0].Trim());
            if (sponsor == null)
            {
                DebugOut.LogWarning(string.Format("No sponsor {0} for the sponsor data", values[0]));
                continue;
            }

            if (values[1].Length > 0)
            {
                sponsor.displayName = values[1];
            }
            ParseInt(values[2], ref sponsor.bucksCost);
            ParseInt(values[3], ref sponsor.creditsCost);
            ParseInt(values[4], ref sponsor.perRaceBonus);
            ParseInt(values[5], ref sponsor.top10Bonus);
            ParseInt(values[6], ref sponsor.negotiationTimeInDays);

            int visible;
            if (int.TryParse(values[7], out visible))
            {
                sponsor.visibleByDefault = visible != 0;
            }
        }
    }
}

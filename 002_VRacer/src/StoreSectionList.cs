using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StoreSectionList", menuName = "VRacer/Store/Section", order = 1)]
public class StoreSectionList : ScriptableObject
{
    public int idOffset;
    public List<StoreItem> list;
    public int liveryCost = 1000;
    public float liveryExponent = 1.5f;

    public int Total
    {
        get
        {
            int total = 0;
            foreach (StoreItem item in list)
            {
                total += item.cost;
            }

            return total;
        }
    }

    /// <summary>
    /// Preview of the first eight livery prices, each followed by a trailing comma.
    /// </summary>
    public string LiveryCost
    {
        get
        {
            string s = "";
            for (int i = 0; i < 8; ++i)
            {
                s += InternalLiveryCost(i) + ",";
            }

            return s;
        }
    }

    /// <summary>
    /// Returns a function that calculates cost out of given existing count argument
    /// </summary>
    public Func<int, int> LiveryCostFunction()
    {
        return NewLiveryCost;
    }

    /// <summary>
    /// This method replaces the variable liveryCost calculation,
    /// in case the user has some "tokens" that allows them to purchase custom skins.
    /// </summary>
    public int NewLiveryCost(int existingCount)
    {
        if (Globals.Profile.remainingCustomSkins > 0)
        {
            return 0;
        }

        return InternalLiveryCost(existingCount);
    }

    /// <summary>
    /// Price grows by the exponent per livery owned and is rounded down to hundreds. With 1000 and
    /// 1.5: 1000, 1500, 2250, 3375→3300.
    /// </summary>
    int InternalLiveryCost(int existingCount)
    {
        return Mathf.RoundToInt(liveryCost * Mathf.Pow(liveryExponent, existingCount)) / 100 * 100;
    }

    [ContextMenu("Reindex")]
    void ReIndex()
    {
        for (int i = 0; i < list.Count; ++i)
        {
            list[i].id = i;
        }
    }
}

[Serializable]
public class StoreItem
{
    public int id;
    public string desc;
    public int cost;

    public string PriceDisplay
    {
        get { return Globals.FormatCredit(cost); }
    }

    /// <summary>
    /// Clone itself
    /// </summary>
    public StoreItem Clone()
    {
        return new StoreItem
        {
            id = this.id,
            desc = this.desc,
            cost = this.cost
        };
    }
}

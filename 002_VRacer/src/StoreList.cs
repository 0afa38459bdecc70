/*
 * Store catalog asset made of section lists, each with an id offset. Clone instantiates a copy and
 * runs Init, which copies every item into a lookup table with its id made store-wide (offset plus
 * local id). GetItemById reads that table, so it returns null until Init has run. Total adds up
 * the section totals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StoreList", menuName = "VRacer/Store/List", order = 1)]
public class StoreList : ScriptableObject
{
    public List<StoreSectionList> list;

    Dictionary<int, StoreItem> _dic = new Dictionary<int, StoreItem>();

    public int Total {
        get {
            int total = 0;
            foreach (var l in list)
            {
                total += l.Total;
            }

            return total;
        }
    }

    public void Init()
    {
        foreach (var l in list)
        {
            foreach (var item in l.list)
            {
                // Items are cloned so rewriting the id leaves the section asset's own items
                // untouched.
                var final = item.Clone();
                // Example: offset 100 and local id 3 give store id 103; a later item that also
                // reaches 103 is logged and skipped, keeping the first.
                int storeId = l.idOffset + item.id;
                final.id = storeId;
                if (_dic.ContainsKey(storeId))
                {
                    Debug.LogError($"Duplicate item id in store: {storeId}");
                }
                else
                {
                    _dic[storeId] = final;
                }
            }
        }
    }

    public StoreList Clone()
    {
        StoreList sl = Instantiate(this);
        // Convert all item ids to be store-wide.
        sl.Init();
        return sl;
    }

    public StoreItem GetItemById(int id)
    {
        StoreItem item = null;
        if (_dic.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }

    /// <summary>
    /// Uses the same offset-plus-id sum as Init but scans the sections directly, so it works
    /// without Init; returns null when no item matches.
    /// </summary>
    public Func<int, int> GetLiveryCostFunction(int storeId)
    {
        foreach (var l in list)
        {
            foreach (var item in l.list)
            {
                int globalId = l.idOffset + item.id;
                if (globalId == storeId)
                {
                    return l.LiveryCostFunction();
                }
            }
        }

        return null;
    }
}

/*
 * Caches flag textures loaded from Resources under "Flags/", keyed by country code; a null or
 * empty code falls back to "us", and the dictionary is created on first use.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FlagManager
{
    static Dictionary<string, Texture2D> _flags;

    public static Texture2D GetFlag(string countryCode)
    {
        if (string.IsNullOrEmpty(countryCode)) { countryCode = "us"; }
        if (_flags == null)
        {
            _flags = new Dictionary<string, Texture2D>();
        }
        // A code with no matching resource is cached as null, so the load is not retried for it.
        if (!_flags.ContainsKey(countryCode))
        {
            _flags[countryCode] = (Texture2D)Resources.Load("Flags/" + countryCode);
        }
        return _flags[countryCode];
    }
}

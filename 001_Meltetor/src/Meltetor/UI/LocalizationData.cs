/*
 * Builds a key-to-string table from tab-separated rows that have one column per language, then
 * serves lookups for one selected language. The constructor fills languages from the header row
 * and entries from the remaining rows. SetLanguage must then run to build the lookup dictionary
 * before Get, Contains or AddOrReplaceKey are used, because all three read _dic. Keys are stored
 * lowercased, and a value missing in the chosen language falls back to the first language's
 * column.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor.UI
{
    [Serializable]
    public class LocalizationData
    {
        public List<string> languages = new List<string>();
        public List<LocalizationItem> entries = new List<LocalizationItem>();

        Dictionary<string, string> _dic;

        public LocalizationData()
        {

        }

        public LocalizationData(string[] lines)
        {
            // The first two header columns are desc and key, and language names start at index 2,
            // so a header "desc\tkey\ten\tfr" gives languages [en, fr].
            var header = lines[0].Split('\t');
            languages = new List<string>();
            for (int i = 2; i < header.Length; i++)
                languages.Add(header[i].Trim());

            for (int i = 1; i < lines.Length; i++)
            {
                string[] tokens = lines[i].Split('\t');
                // The header is row 0 and is never read as an entry. Rows with fewer than two
                // columns or an empty key are skipped.
                if (tokens.Length < 2 || string.IsNullOrEmpty(tokens[1])) continue;
                var item = new LocalizationItem();
                item.desc = tokens[0].Trim();
                item.key = tokens[1].ToLower().Trim();
                item.values = new string[languages.Count];
                // Only columns present in both the row and the header are copied. A short row
                // leaves its trailing values null, and SetLanguage later swaps those for the first
                // language's value.
                for (int j = 2; j < Mathf.Min(tokens.Length, header.Length); j++)
                    item.values[j - 2] = ReplaceEscCharacters(tokens[j]);
                entries.Add(item);
            }
        }


        public void SetLanguage(string language)
        {
            int langIndex = -1;
            for (int i = 0; i < languages.Count; i++)
            {
                // Matching is by prefix and the last match wins, so with languages [en, en-US] a
                // request for "en" selects index 1.
                if (languages[i].StartsWith(language))
                {
                    langIndex = i;
                }
            }

            if (langIndex == -1)
            {
                Debug.Log("Language not found: " + language + ", reverting to default language");
                langIndex = 0; //default language
            }

            // A fresh dictionary is built on every call, so keys added through AddOrReplaceKey are
            // dropped when the language changes. If two entries share a key, the later one
            // overwrites the earlier.
            _dic = new Dictionary<string, string>();
            foreach (var item in entries)
            {
                string val = item.values[langIndex];
                if (string.IsNullOrEmpty(val)) //if missing default to first language
                    val = item.values[0];
                _dic[item.key] = val;
            }
        }

        public string Get(string key)
        {
            key = key.ToLower();
            if (_dic.ContainsKey(key))
                return _dic[key];

            return null;
        }

        public bool Contains(string key)
        {
            return _dic.ContainsKey(key.ToLower());
        }

        public static string ReplaceEscCharacters(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";

            // In the sheet, '|' encodes a line break. RevertEndOfLine does the inverse for stored
            // values.
            string r = s.Replace('|', '\n');
            r = r.Replace('△', '\u2006');
            return r.Trim();
        }

        public void AddOrReplaceKey(string key, string value)
        {
            if (_dic != null)
            {
                _dic[key] = value;
            }
            else
            {
                Debug.LogError("Localization dictionary doesn't exist");
            }
        }

        public override string ToString()
        {
            // Produces a header row in the same layout the constructor parses.
            // LocalizationItem.ToString produces the matching data rows.
            string s = "desc\tkey";
            foreach (var lang in languages)
            {
                s += "\t" + lang;
            }

            return s;
        }
    }

    [Serializable]
    public class LocalizationItem
    {
        public string desc = "";
        public string key = "";
        public string[] values;

        public override string ToString()
        {
            string s = desc + "\t" + key;
            foreach (var v in values)
            {
                s += "\t" + v;
            }

            return s;
        }

        public void RevertEndOfLine()
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                    values[i] = values[i].Replace('\n', '|');
            }
        }
    }
}

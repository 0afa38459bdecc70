/*
 * Decides whether a log line is shown and in what colour by matching its text against filter
 * entries; unmatched text gets white and logUnfiltered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "JLogFilter", menuName = "Meltetor/JLogFilter", order = 1)]
public class JLogFilter : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public List<string> list = null;
        public List<TextAsset> scriptsList = null;
        public bool log = true;
        public Color color = Color.green;
    }

    public List<Entry> filters;
    public bool logUnfiltered = true;

	public bool Filter(string inString, out string color)
	{
		foreach(Entry e in filters)
		{
			foreach(string s in e.list)
			{
				if(inString.Contains(s))
				{
					color=ColorUtility.ToHtmlStringRGB(e.color);
					return e.log;
				}
			}
		}
		
		// Runs only after all entries' text lists fail to match, so a later entry's text match
		// beats an earlier entry's script-name match.
		foreach(Entry e in filters)
		{
			foreach(TextAsset t in e.scriptsList)
			{
				if(inString.Contains(t.name))
				{
					color=ColorUtility.ToHtmlStringRGB(e.color);
					return e.log;
				}
			}
		}
		color="FFFFFF";
		return logUnfiltered;
	}
}

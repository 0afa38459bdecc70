/*
 * Parses SubRip subtitle text into entries whose start and end times are in seconds. Each block is
 * read as a sequence-number line, a "hh:mm:ss,mmm --> hh:mm:ss,mmm" line, then text lines up to a
 * blank line. SubtitleManager passes it downloaded file contents.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Meltetor
{
    public class SubtitleEntry
    {
        public float startTime;
        public float endTime;
        public string text;
    }

    public class SRTParser
    {
        public static List<SubtitleEntry> Parse(string srtContent)
        {
            List<SubtitleEntry> entries = new List<SubtitleEntry>();
            string[] lines = srtContent.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);

            if (lines == null) return entries;
            int i = 0;
            while (i < lines.Length)
            {
                // skip sequence number
                i++;
                if (i >= lines.Length) break;
                // parse time codes
                Match match = Regex.Match(lines[i], @"(\d{2}):(\d{2}):(\d{2}),(\d{3}) --> (\d{2}):(\d{2}):(\d{2}),(\d{3})");
                // If the line after the sequence number isn't a time code, the loop moves past it,
                // and the line after it is then treated as the next sequence number.
                if (!match.Success)
                {
                    i++;
                    continue;
                }
                float startTime = TimecodeToSeconds(match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value,
                    match.Groups[4].Value);
                float endTime = TimecodeToSeconds(match.Groups[5].Value, match.Groups[6].Value, match.Groups[7].Value,
                    match.Groups[8].Value);

                // parse subtitle text
                i++;
                string text = "";
                // Text lines are joined with newlines and trimmed; a blank or whitespace-only line
                // ends the block, and a block with no text still adds an entry with empty text.
                while (i < lines.Length && !string.IsNullOrWhiteSpace(lines[i]))
                {
                    text += lines[i] + "\n";
                    i++;
                }

                entries.Add(new SubtitleEntry {startTime = startTime, endTime = endTime, text = text.Trim()});
                i++;
            }
            return entries;
        }

        private static float TimecodeToSeconds(string h, string m, string s, string ms)
        {
            // E.g. 01:02:03,500 gives 3600 + 120 + 3 + 0.5 = 3723.5 seconds.
            return (int.Parse(h) * 3600) + (int.Parse(m) * 60) + (int.Parse(s)) + (int.Parse(ms) / 1000f);
        }
    }
}

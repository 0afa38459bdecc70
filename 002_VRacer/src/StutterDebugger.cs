/*
 * Records and parses stutter traces. Write produces one semicolon-separated line per call: a
 * running index, milliseconds since the previous call, the main camera pose, then each race
 * opponent's bike pose. Read parses a file of such lines back into Entry objects with position and
 * rotation lists. Formatting and parsing both use the current culture.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StutterDebugger
{
    private float _lastTime;

    private int _index;

    public class Entry
    {
        public int index;
        public int dt;
        public List<Vector3> positions = new List<Vector3>();
        public List<Quaternion> rotations = new List<Quaternion>();

        public bool stutter;

        /// <summary>
        /// Fields are index, dt, then groups of seven (x, y, z, qx, qy, qz, qw). The loop stops
        /// before the last part, the empty string after the trailing ';'. With one opponent there
        /// are 17 parts; groups start at 2 and 9, and 16 is not below 16.
        /// </summary>
        public Entry(string line)
        {
            string[] parts = line.Split(';');
            Debug.Log(string.Format("{0}...", parts.Length));

            index = int.Parse(parts[0]);
            dt = int.Parse(parts[1]);
            for (int i = 2; i < parts.Length - 1; i += 7)
            {
                Decode(parts, i);
            }
        }

        public void Decode(string[] data, int i)
        {
            Debug.Log(string.Format("{0} --> {1}", i, data[i]));
            Vector3 pos = new Vector3(float.Parse(data[i]), float.Parse(data[i + 1]), float.Parse(data[i + 2]));
            Quaternion rotation = new Quaternion(float.Parse(data[i + 3]), float.Parse(data[i + 4]), float.Parse(data[i + 5]), float.Parse(data[i + 6]));

            positions.Add(pos);
            rotations.Add(rotation);
        }
    }

    public StutterDebugger()
    {
        // Time.time is frame time, so two Write calls in the same frame measure zero.
        _lastTime = Time.time;
    }

    public string Write()
    {
        float dt = Time.time - _lastTime;
        _lastTime = Time.time;

        // Rounded to whole milliseconds, e.g. 0.0166 s gives 17. Under 2 ms returns null without
        // advancing the index.
        dt = Mathf.RoundToInt(dt * 1000f);
        if (dt < 2)
        {
            return null;
        }

        // Needs a camera tagged main; each pose is the seven-value string from Position.
        string result = string.Format("{0};{1};{2};", _index, dt, Position(Camera.main.transform));

        foreach (Opponent o in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
        {
            result += Position(o.bike.transform) + ";";
        }

        _index++;

        return result;
    }

    public List<Entry> Read(string fileName)
    {
        // Reads from persistent data; blank lines are skipped, and any malformed line throws from
        // Entry's parsing.
        string[] lines = File.ReadAllLines(Path.Combine(Application.persistentDataPath, fileName));
        List<Entry> result = new List<Entry>();
        foreach (string line in lines)
        {
            if (string.IsNullOrEmpty(line))
                continue;
            result.Add(new Entry(line));
        }

        return result;
    }

    public string Position(Transform tr)
    {
        return string.Format("{0};{1};{2};{3};{4};{5};{6}", tr.position.x, tr.position.y, tr.position.z, tr.rotation.x, tr.rotation.y, tr.rotation.z, tr.rotation.w);
    }
}

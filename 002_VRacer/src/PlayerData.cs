using System;
using UnityEngine;

/// <summary>
/// What is shown of the rider of a bike: the name, and the portrait rendered for the replay
/// overlay (made on first need and cached here; the bike destroys it with itself).
/// </summary>
[Serializable]
public class PlayerData
{
    public string name;

    [NonSerialized]
    public Texture portrait;

    public PlayerData()
    {
    }

    public PlayerData(string name)
    {
        this.name = name;
    }
}

/*
 * Stores a race as a track id plus one encoded byte array per bike animation, kept in a single
 * binary file. Serialize encodes each bike animation into encoded and writes the file. Deserialize
 * reads the same layout, and PostDeserialize rebuilds the bike animations from the arrays.
 */
using System.Collections.Generic;
using System.IO;

namespace Meltetor {
  [System.Serializable]
  public class RaceAnimationController {
    public string trackId;
    public List<byte[]> encoded = new List<byte[]>();

    /// <summary>
    /// Only the encoded arrays are serialized, so after any other deserialization PostDeserialize
    /// must run to rebuild this list.
    /// </summary>
    [System.NonSerialized] 
    private List<BikeAnimationController> _bikeAnimations = new List<BikeAnimationController>();
    
    public List<BikeAnimationController> BikeAnimations => _bikeAnimations;

    public RaceAnimationController(){}

    public RaceAnimationController(string trackId, List<BikeAnimationController> animations)
    {
      this.trackId = trackId;
      _bikeAnimations = animations;
    }
    
    public void Serialize(string path)
    {
      // New arrays are appended after whatever encoded already holds.
      foreach(var k in _bikeAnimations)
        k.Encode(x=>encoded.Add(x));
      using (var ms = new MemoryStream())
      using (var writer = new BinaryWriter(ms))
      {
        // Layout: a flag for trackId, then the length-prefixed string when present, then the entry
        // count. Each entry follows as its length, or -1 for null, then its bytes.
        writer.Write(trackId != null);
        if(trackId != null)
          writer.Write(trackId);
        writer.Write(encoded.Count);
        foreach(var e in encoded)
        {
          writer.Write(e != null ? e.Length : -1);
          if(e != null)
            writer.Write(e);
        }
        writer.Flush();
        File.WriteAllBytes(path, ms.ToArray());
      }
    }

    public void PostDeserialize()
    {
      _bikeAnimations = new List<BikeAnimationController>();
      foreach(var c in encoded)
        _bikeAnimations.Add(BikeAnimationController.Decode(c));
    }

    public static RaceAnimationController Deserialize(string path)
    {
      var b = File.ReadAllBytes(path);
      using (var ms = new MemoryStream(b))
      using (var reader = new BinaryReader(ms)) {
        var animation = new RaceAnimationController();
        animation.trackId = reader.ReadBoolean() ? reader.ReadString() : null;
        var count = reader.ReadInt32();
        for (var i = 0; i < count; i++)
        {
          var length = reader.ReadInt32();
          animation.encoded.Add(length >= 0 ? reader.ReadBytes(length) : null);
        }
        animation.PostDeserialize();
        return animation;
      }
    }
  }
}

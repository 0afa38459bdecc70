/*
 * Holds a listed custom track's metadata plus packed track data, which the property below unpacks
 * on demand.
 */
using System;

namespace VRacer.TrackEditor
{
    [Serializable]
    public class CustomTrackDesc
    {
        public string _id;
        public string userId;
        public string userName;
        public string trackName;
        public string data;
        public float averageRating;
        public CustomTrackFormat CustomTrackFormat
        {
            get
            {
                // Each read unpacks data again into a new object, or gives null if the JSON fails
                // to parse.
                var customTrack = CustomTrackFormat.Deserialize(data);
                return customTrack;
            }
        }
    }
}

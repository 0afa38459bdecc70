using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Livery
{
    /// <summary>
    /// The compositions of one player's bike, suit and helmet, plus the logos their decals use, as
    /// one JSON text to send to others. ToJSON and FromJSON run the compositions' own colour
    /// conversions, so a list survives the round trip.
    /// </summary>
    [Serializable]
    public class DecalCompositionList
    {
        public List<DecalComposition> list = new List<DecalComposition>();

        public string ToJSON()
        {
            // The colours are carried by string fields that must be filled before serialising.
            foreach (var composition in list)
            {
                if (composition != null)
                    composition.PrepareSerialization();
            }
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Text without a "list" member, such as a single composition, gives an empty list.
        /// </summary>
        public static DecalCompositionList FromJSON(string json)
        {
            var compositionList = JsonConvert.DeserializeObject<DecalCompositionList>(json);
            if (compositionList.list == null)
                compositionList.list = new List<DecalComposition>();
            foreach (var composition in compositionList.list)
            {
                if (composition != null)
                    composition.PostDeserialization();
            }
            return compositionList;
        }
    }
}

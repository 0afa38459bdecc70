/*
 * Stores a bike's look as three variation indices and three livery store ids, one pair per slot
 * 0–2, plus an optional shared livery read from compressed JSON. Deserialize2 and Serialize2 turn
 * the six ints into pipe-separated text and back. Randomize fills the slots from the livery
 * service, and CheckLiveryValidity replaces any livery id that does not match its slot and
 * variation. ReadSharedLivery sets the variations from the shared compositions and resets every
 * livery id to -1.
 */
using System;
using Newtonsoft.Json;
using Livery;

namespace VRacer.DataModel
{
    [System.Serializable]
    public class BikeSkin
    {
        /// <summary>
        /// Static, so it is shared by every BikeSkin: the first Randomize call picks 0–5 and each
        /// later call adds one, with no wrap here, so successive skins get consecutive values, e.g.
        /// 4, 5, 6.
        /// </summary>
        static int              _rndAlbedo = -1;

        public int[]            selectedVariations  = new int[3] ;
        public int              mainAlbedoIndex = 0;
        /// <summary>
        /// -1 marks a slot with no livery chosen.
        /// </summary>
        public int[]            selectedLiveries    = new int[] { -1, -1, -1 };

        private DecalCompositionList   _sharedLivery = null;
        public DecalCompositionList    SharedLivery { get { return _sharedLivery;  } }

    public void                 Deserialize(long data)
        {
            // Keeps the last two decimal digits, e.g. 1234 gives 34.
            mainAlbedoIndex = (int) ((data / 1) % 100);
        }

        public long                 Serialize()
        {
            long        result = 0;

            return result;
        }

        public void                 Deserialize2(string data)
        {
            // Needs at least six fields, as in "0|2|1|-1|-1|-1"; fewer fields throw
            // IndexOutOfRangeException and non-numeric ones throw FormatException.
            var d = data.Split( '|' );

            selectedVariations[0]   = int.Parse( d[0] );
            selectedVariations[1]   = int.Parse( d[1] );
            selectedVariations[2]   = int.Parse( d[2] );

            selectedLiveries[0] = int.Parse(d[3]);
            selectedLiveries[1] = int.Parse(d[4]);
            selectedLiveries[2] = int.Parse(d[5]);
        }

        public string               Serialize2()
        {
            string result           =   selectedVariations[0].ToString() + "|" + selectedVariations[1].ToString() + "|" + selectedVariations[2].ToString() + "|" +
                selectedLiveries[0].ToString() + "|" + selectedLiveries[1].ToString() + "|" + selectedLiveries[2].ToString();

            return result;
        }


        public void                 Randomize( string skinName = null )
        {
            if (_rndAlbedo==-1)
                _rndAlbedo = new System.Random().Next( 0, 6 );
            else
                _rndAlbedo++;

            // randomize skins
            for (var i = 0; i < 3; i++)
                selectedVariations[i]   = UnityEngine.Random.Range( 0, 3 );

            for (var i = 0; i < 3; i++)
                selectedLiveries[i]     = JServices.Get<ILiveryService>().Library.GetRandomDefaultLivery( i, selectedVariations[i], _rndAlbedo, skinName );
        }


        public void   CheckLiveryValidity()
        {
            for (var i = 0; i < 3; i++)
            {
                var e   = selectedLiveries[i];
                var test    = e >= 0;
                if (test)
                {
                    LiveryType lt;
                    int        type,variation, id;

                    LiveryLibrary.DecodeStoreId(e, out lt, out type, out variation, out id);
                    // A livery stays only if it decodes to this slot's type, the slot's current
                    // variation and a non-negative id.
                    test = type == i && variation == selectedVariations[i] && id >= 0;
                }

                if(!test)
                    selectedLiveries[i] = LiveryLibrary.GetLiveryStoreId(LiveryType.Store, i, selectedVariations[i], e);
            }
        }

        public void     ReadSharedLivery(string d)
        {
            // Null or empty input clears the shared livery and leaves the slots unchanged.
            if (string.IsNullOrEmpty(d))
            {
                _sharedLivery = null;
                return;
            }
            string s            = null;

            try
            {
                s               = Zipper.DecompressStringFromBase64(d);
            }
            catch (Exception)
            {
                // Undecodable input also returns early, before the slots are touched.
                _sharedLivery = null;
                return;
            }

            try
            {
                _sharedLivery = DecalCompositionList.FromJSON( s );
                // An empty list means the JSON may hold one composition rather than a list, so
                // that form is tried next.
                if (_sharedLivery.list.Count == 0)
                {
                    var decalComposition = DecalComposition.FromJSON(s);
                    if(decalComposition!=null)
                        _sharedLivery.list.Add(decalComposition);
                }
            }
            catch (Exception)
            {
                var decalComposition        = DecalComposition.FromJSON(s);
                _sharedLivery               = new DecalCompositionList();
                _sharedLivery.list.Add( decalComposition );
            }

            // Any livery picked earlier is dropped while a shared livery is applied.
            selectedLiveries = new int[] { -1, -1, -1 };
            foreach (var e in _sharedLivery.list)
            {
                // Types 3 and above have no slot. If two compositions share a type, the later
                // one's variation wins.
                if (e.type >= 3)
                    continue;

                selectedVariations[e.type] = (int) e.variation;
            }
        }

        public override string ToString()
        {
            return string.Format( "skin [{0},{1},{2}], liveries=[{3},{4},{5}]", selectedVariations[0], selectedVariations[1], selectedVariations[2], selectedLiveries[0], selectedLiveries[1], selectedLiveries[2] );
        }
    }
}

/*
 * Serializable result of one career node race, holding time, rank and score under an id that packs
 * career and node together.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace VRacer.DataModel
{
    [Serializable]
    public class CareerHistoryEntry
    {
        public int id;
        public int time;
        public int rank;
        public int score;

        public override string ToString()
        {
            return rank.ToString() + " t=" + time + " score=" + score;
        }

        public void CopyTo(CareerHistoryEntry dst)
        {
            dst.id = id;
            dst.rank = rank;
            dst.time = time;
            dst.score = score;
        }

        /// <summary>
        /// Packs as careerId*1000+nodeId, so career 2 and node 15 give 2015, which CareerId and
        /// NodeId split back; this round trip holds only for node ids 0 to 999.
        /// </summary>
        public int SetId(int careerId, int nodeId)
        {
            id = careerId * 1000 + nodeId;
            return id;
        }

        public int CareerId { get { return id / 1000; } }
        public int NodeId { get { return id % 1000; } }
    }
}

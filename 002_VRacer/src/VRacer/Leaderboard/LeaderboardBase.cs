/*
 * Holds the game mode and type that a leaderboard component was last refreshed with, and defines
 * value types for ghost replay entries and ghost replay data with owner and livery.
 */
using System;

namespace VRacer.Leaderboard
{
	public class LeaderboardBase : JMonoBehaviour
	{
		public GameMode mode;
		public GameType type;

		public void Refresh(GameMode gameMode, GameType gameType)
		{
			mode = gameMode;
			type = gameType;
		}

		public override string ToString()
		{
			// The dot-joined name, type, mode, type and instance id label one specific component
			// in logs.
			return String.Format("{0}.{1}.{2}.{3}.{4}", gameObject.name, GetType(), mode, type, GetInstanceID());
		}
	}

    [Serializable]
    public struct GhostEntry
    {
        public string id;
        public int time;
        public string userId;
        public string userName;
        int _index;
        public int Index => _index;

        /// <summary>
        /// If the id has no colon, LastIndexOf returns -1 and the whole id is parsed. A non-numeric
        /// tail throws FormatException.
        /// </summary>
        public GhostEntry(string id, int time, string userId)
        {
            this.id = id;
            this.time = time;
            this.userId = userId;
            userName = null;

            // id is <trackId>:<index>
            _index = Int32.Parse(id.Substring(id.LastIndexOf(":") + 1));
        }

        /// <summary>
        /// Entries built this way always report Index 0.
        /// </summary>
        public GhostEntry(string userId, string userName, string entryId, int time)
        {
            this.userId = userId;
            this.userName = userName;
            id = entryId;
            this.time = time;
            _index = 0;
        }
    }

	public struct GhostData
	{
		public byte[] replay;
		public string playerName;
		public string livery;

		public GhostData(byte[] replay, string playerName, string livery)
		{
			this.replay = replay;
			this.playerName = playerName;
			this.livery = livery;
		}
	}
}

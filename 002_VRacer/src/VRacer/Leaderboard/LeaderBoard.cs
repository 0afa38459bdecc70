/*
 * Defines leaderboard entries that keep one integer `data`, read either as a time in milliseconds
 * or as a point count, plus a comparer that orders entries by that integer. LeaderBoardItemBase
 * holds the shared fields and a random `_uid` used by ToString. LeaderBoardItem adds Time and
 * Points views over `data` and picks its display text by `displayMode`. LeaderBoardPlayerData
 * pairs a player id with a rank and a country.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace VRacer.Leaderboard
{
	[Serializable]
	public class LeaderBoardItem : LeaderBoardItemBase
	{
		/// <summary>
		/// Converts between seconds and the stored milliseconds with rounding: setting 12.3456
		/// stores 12346, which reads back as 12.346.
		/// </summary>
		public float Time
		{
			get
			{
				return data * 0.001f;
			}

			set
			{
				data = Mathf.RoundToInt(value * 1000.0f);
			}
		}

		/// <summary>
		/// Reads and writes `data` unchanged. It is kept out of JSON because the base `data` field
		/// already carries the value.
		/// </summary>
		[JsonIgnore]
		public int Points
		{
			get
			{
				return data;
			}

			set
			{
				data = value;
			}
		}

		public string country;

		[JsonIgnore]
		public string Display
		{
			get
			{ 
				// `displayMode` defaults to Time, the first enum value, so entries show as times
				// unless set to Score. Score formats with thousands grouping, for example 12345
				// becomes "12,345".
				switch(displayMode)
				{
					case DataType.Time:
						return Timer.Display(Time);

					case DataType.Score:
						return string.Format("{0:#,0}", Points);

					default:
						return "";
				}
			}
		}

		public LeaderBoardItem()
		{
		}

		public LeaderBoardItem(string id, string user, int score, int rank, int xpRank, string country) : base(id, user, rank, score, null)
		{
			this.xpRank = xpRank;
			this.country = country;
		}

		/// <summary>
		/// Seconds become milliseconds before reaching the base, so 61.589 is stored as 61589.
		/// </summary>
		public LeaderBoardItem(string id, string user, float time, int rank, ulong ugc = 0) : base(id, user, rank, Mathf.RoundToInt(time * 1000.0f), null)
		{
			this.ugc = ugc;
		}

		public LeaderBoardItem(string id, string user, int data, int rank, int[] details, ulong ugc = 0) : base(id, user, rank, data, details, ugc)
		{
			this.data = data;
		}

		/// <summary>
		/// The getter needs `details` to be non-null with at least one element. The setter replaces
		/// the whole array and zeroes the other two slots.
		/// </summary>
		[JsonIgnore]
		public int FinishedRaces
		{
			get
			{
				return details[0];
			}

			set
			{
				details = new int[] { value, 0, 0 };
			}
		}

		public override string ToString()
		{
			return _uid + " - " + rank + " - " + user + " - " +
			       Display;
		}

		public int xpRank = -1;

		/// <summary>
		/// Ascending order puts the smallest `data` first, for the fastest time. Descending order
		/// puts the largest first, for the most points.
		/// </summary>
		public class Comparer : System.Collections.Generic.IComparer<LeaderBoardItem>
		{
			private bool _ascending = true;

			public Comparer(bool ascending = true)
			{
				_ascending = ascending;
			}

			public int Compare(LeaderBoardItem x, LeaderBoardItem y)
			{
				if (_ascending == false)
				{
					return y.data.CompareTo(x.data);
				}
				return x.data.CompareTo(y.data);
			}
		}
	}

	public class LeaderBoardItemBase
	{
		public string id;
		public string user;
		public int rank;
		public int data;
		public int[] details;
		public ulong ugc;
		public DataType displayMode;

		public enum DataType
		{
			Time,
			Score,
			None,
			/// <summary>
			/// An alias with the same value as Score, so switches on Score also match it.
			/// </summary>
			Int = Score
		}

		protected int _uid;
		public bool IsUser => JServices.Get<VRacer.Server.INodeServer>().UserId == id;

		public LeaderBoardItemBase()
		{
		}

		public LeaderBoardItemBase(string id, string user, int rank, int data, int[] details = null,
			ulong ugc = 0)
		{
			this.id = id;
			this.user = user;
			this.rank = rank;
			this.data = data;
			this.details = details;
			this.ugc = ugc;
			// Random.Range with int bounds gives 0 to 9999. Two items can share a value.
			_uid = UnityEngine.Random.Range(0, 10000);
		}
	}

	[System.Serializable]
	public class LeaderBoardPlayerData
	{
		public string id;
		public int rank;
		public string country;

		public LeaderBoardPlayerData(string id, int? rank, string country)
		{
			this.id = id;
			// A missing rank becomes 1.
			this.rank = rank.HasValue ? rank.Value : 1;
			this.country = country;
		}
	}
}

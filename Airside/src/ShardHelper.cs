using System.Collections.Generic;
using System.Linq;

public class ShardHelper
{
	#region Constants
	public const int MIN_SERVER_COUNT = 3;
	public const float MAX_PERCENTAGE_FULL = 0.8f;
	public const float TIME_TO_WAIT_SERVERS_RESPONSE = 3f;
	#endregion
	
	#region Public Methods
	/// <summary>
	/// Other clients will also take care of creating new servers if needed in accordance with the "all full" and "min servers" logic.
	/// This can lead to multiple clients being able to create new servers simultaneously, however it was decided that this was acceptable.
	/// I.e. If all servers are full, multiple clients can create new servers. This cannot occur when below the min limit,
	/// as we know all other clients will wait for all servers to reply before considering this.
	/// </summary>
	public static void CreateNewServerIfRequired(ref List<Shard> knownShards)
	{
		// Zero when at least the minimum number of shards is known, so no shards are created for the
		// minimum; e.g. 5 known gives 0, and one extra for "all full" then makes 1, creating
		// one.
		int shardsToCreate = System.Math.Max(0, MIN_SERVER_COUNT - knownShards.Count);
		
		if (shardsToCreate > 0)
		{
			TORBENIADebug.Log(string.Format("ShardHelper.CreateNewServerIfRequired - Adding {0} servers as we need a min of {1} servers.", shardsToCreate, MIN_SERVER_COUNT));
		}
		
		int knownFullShardCount = knownShards.Count(knownShard => knownShard.PercentageFull >= MAX_PERCENTAGE_FULL);

		// Requiring a non-zero full count keeps an empty list from counting as "all full"; with no
		// shards only the minimum rule applies.
		if (knownFullShardCount > 0 && knownFullShardCount == knownShards.Count)
		{
			shardsToCreate++;
			TORBENIADebug.Log(string.Format("ShardHelper.CreateNewServerIfRequired - Adding another server as all current servers are full."));
		}

		// New shards are added one at a time so each name lookup sees the shards added before it
		// and picks a different free index.
		for (int shardIndex = 0; shardIndex < shardsToCreate; shardIndex++)
		{
			Shard newShard = CreateNewShard(knownShards);
			knownShards.Add(newShard);
		}
	}

	/// <summary>
	/// This needs to be done whenever we refetch server status, as friends may move servers.
	/// </summary>
	public static void UpdateFriendsStatusOnShard(List<Shard> knownShards)
	{
		foreach (Shard shard in knownShards)
		{
			// Counts are only added to, never reset here, so a shard reused from an earlier fetch
			// needs FriendsOnShard zeroed first or friends are counted twice.
			foreach (FriendData friend in FriendsManager.Instance.FriendList.Values)
			{
				if (friend.StatusData.Status == CommConstants.Status.Online && friend.StatusData.ShardName == shard.ShardName)
				{
					shard.FriendsOnShard++;
				}
			}
		}
	}
	#endregion

	#region Private Methods
	public static Shard GetPreferredShard(List<Shard> knownShards)
	{
		List<Shard> serversWithFriends = GetServersWithFriendsInThem(knownShards);

		if (serversWithFriends.Count > 0)
		{
			return GetServerWithMostFriends(serversWithFriends);
		}

		return GetMostPopulatedServer(knownShards);
	}
	
	private static Shard GetServerWithMostFriends(List<Shard> serversWithFriends)
	{
		// Callers must pass a non-empty list. Using strict greater-than keeps the first shard in
		// list order on a tie.
		Shard serverWithMostFriends = serversWithFriends[0];
		
		foreach (Shard shard in serversWithFriends)
		{
			if (shard.FriendsOnShard > serverWithMostFriends.FriendsOnShard)
			{
				serverWithMostFriends = shard;
			}
		}
		
		TORBENIADebug.Log(string.Format("ShardHelper.GetServerWithMostFriends() - Server with most friends is {0}. We have {1} friend there.", serverWithMostFriends.ShardName, serverWithMostFriends.FriendsOnShard));

		return serverWithMostFriends;
	}

	private static Shard GetMostPopulatedServer(List<Shard> knownShards)
	{
		// Throws on an empty list; callers are expected to have run CreateNewServerIfRequired
		// first, which adds a shard with room when all are full. Ties keep the earliest shard.
		Shard mostPopulatedServer = knownShards.FirstOrDefault(shard => shard.PercentageFull < MAX_PERCENTAGE_FULL) ?? knownShards[0];

		foreach (Shard shard in knownShards)
		{
			if (shard.PercentageFull > mostPopulatedServer.PercentageFull && shard.PercentageFull < MAX_PERCENTAGE_FULL)
			{
				mostPopulatedServer = shard;
			}
		}
		
		TORBENIADebug.Log(string.Format("ShardHelper.GetMostPopulatedServer() - Most populated server with most friends is {0}. It is {1} full.", mostPopulatedServer, mostPopulatedServer.PercentageFull));

		return mostPopulatedServer;
	}
	
	private static List<Shard> GetServersWithFriendsInThem(IEnumerable<Shard> knownShards)
	{
		return knownShards.Where(knownShard => knownShard.FriendsOnShard > 0).ToList();
	}

	private static Shard CreateNewShard(IEnumerable<Shard> knownShards)
	{
		int firstAvailableShardIndex = GetFirstAvailableShardIndex(knownShards);

		SceneConstants.Shard newShardName = (SceneConstants.Shard)firstAvailableShardIndex;
		Shard newShard = new Shard
		{
			ShardName = newShardName,
			PercentageFull = 0f,
			FriendsOnShard = 0
		};

		return newShard;
	}

	private static int GetFirstAvailableShardIndex(IEnumerable<Shard> knownShards)
	{
		List<int> knownShardNames = knownShards.Select(shard => (int)shard.ShardName).ToList();

		// Starts at 1, so enum value 0 is never handed out, and assumes the enum values run from 0
		// without gaps.
		for (int i = 1; i < System.Enum.GetValues(typeof(SceneConstants.Shard)).Length; i++)
		{
			if (!knownShardNames.Contains(i))
			{
				return i;
			}
		}

		TORBENIADebug.LogError("ShardHelper.GetFirstAvailableShardIndex() - Ran out of new server names, increase server list size.");
		// The -1 is not checked by CreateNewShard, which casts it to a shard name unchanged.
		return -1;
	}
	#endregion
}

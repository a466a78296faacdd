/*
 * Plain data holder for one shard's name, fill percentage and friend count.
 */
using UnityEngine;

public class Shard
{
    public SceneConstants.Shard ShardName;
    public float PercentageFull;
    public int   FriendsOnShard;
}

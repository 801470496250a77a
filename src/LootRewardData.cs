/*
 * Data holders that ConfigData fills from the config JSON: ranked level limits as pairs of level
 * cap and minimum rating, plus loot chances and multipliers.
 */
using System;

[Serializable]
public class LimitationData
{
	public int maxLevel;
	public int minRating;
}

public class LootRewardData
{
	public float lootHardChance;
	public float lootSoftChance;
	public float lootExpChance;
	public float perkBaseChance;
	public float perkCumulationChance;

	public float hardMultiplier;
	public float softMultiplier;
	public float xpMultiplier;
}

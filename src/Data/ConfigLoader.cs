/*
 * Parses the config JSON with Json.NET into private classes whose short field names match the JSON
 * keys, then pushes the values into live game objects. ApplyConfig first compares the running
 * client's version with the config's minimum version. An outdated client only gets a popup whose
 * button quits the app. Otherwise ApplyConfig copies economy and mode settings into Settings, then
 * overwrites fields on the matching Blueprint assets and Module prefabs. ModuleDatabase must have
 * run Awake before this, because GetModulePrefab reads the dictionary filled there.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;

namespace Data
{
	public class ConfigLoader
	{
		/// <summary>
		/// The short names are the JSON keys; the field each one fills on Blueprint can be read off
		/// the assignments in ApplyConfig, e.g. rc becomes repairCost and hrc becomes sellChance.
		/// </summary>
		private class ShipGridData 
		{
			public string name;
			public ModuleTypes[] g;
			/// <summary>
			/// These stay 1 when the JSON omits them, since Json.NET only sets members that are
			/// present in the text.
			/// </summary>
			public int w = 1;
			public int h = 1;
			public int s;
			public string sname;
			public int ssc;
			public float ms;
			public float ts;
			public int cst;
			public int lr;
			public int rt;
			public int t;
			public int mir;
			public int mxr;
			public int xp;
			public int rm;
			public int rc;
			public int hc;
			public int hrm;
			public int rrc;
			public float hrc;
			public int d;
			public int sa;
			public int sd;
			/// <summary>
			/// Paired with Blueprint.mods by position in ApplyModData, not by name.
			/// </summary>
			public List<ModData> mData = new List<ModData>();
			public int ffae;
		}

		/// <summary>
		/// One flat record serves every module kind; ApplyConfig reads each group only when the
		/// prefab's runtime type matches it.
		/// </summary>
		private class ModuleData
		{
			public string name;
			public int rl;
			public int i;
			public int t;
			public int c;
			public int w;
			public int h;
			public int a; // armor
			public float r; // reflect
			public float pu; // powerUsage
			public float pg; // powerGeneration
			public float m; // mass
			public float ep; //enginePower
			public float ts; //engineTurnSpeed
			public float hlt; // moduleHealth
			
			public float er; //explosionRadius
			public float ed;	//explosionDamage
			
			public int cst; //cost
			public int hcst; //hardcost
		
			// Weaponsystems
			public float dmg;
			public float ats;
			public float fc;
			public float ss;
			public float rng;
			public float ip;
			public float imf;
			public float rp;
			public float rf;
			
			
			//laser
			public float msd;

			//missile
			public float mer;
			public int mc;
			public float mef;
			public float mlf;
			public float mspd;
			public float macc;
			public float mfj;

			//shield
			public float sr;
			public float sa;
			public float smr;
			public float srs;

			//pierce
			public float ddo;

			//afterBurner
			public float dur;
			public float cd;
			public float mvmb;
			public float tb;
			public float dc;

			//pointdefense
			public float pdr;
			public float pdmsc;
			public float pdmnc;
			public float pdtc;
			public float pdd;
		}
		
		/// <summary>
		/// Root object of the config JSON.
		/// </summary>
		private class ConfigData
		{
			public Dictionary<string, ModuleData> modules;
			public Dictionary<string, ShipGridData> blueprints;
			public string minimumVersion;
			public int checkLine;
			public int lossLine;
			public int masterLine;
			public int activeSeason;
			public List<long> levelLimits;
			public List<LimitationData> rankedLevelLimits;
			public List<float> levelDiscounts;
			public int freeSlots;
			public List<int> slotPrices;
			public int durabilityLossOnWin;
			public int durabilityLossOnLoss;
			public LootRewardData lootData;
			/// <summary>
			/// The three IAP tables share the same six keys. These initial values remain when the
			/// JSON omits the member.
			/// </summary>
			public Dictionary<string, int> iaps = new Dictionary<string, int>{
				{"com.talrinix.game.free.spaceshipbattles.usd1", 20},
				{"com.talrinix.game.free.spaceshipbattles.usd4", 100},
				{"com.talrinix.game.free.spaceshipbattles.usd10", 300},
				{"com.talrinix.game.free.spaceshipbattles.usd25", 800},
				{"com.talrinix.game.free.spaceshipbattles.usd50", 2000},
				{"com.talrinix.game.free.spaceshipbattles.usd75", 3500}
			};
			/// <summary>
			/// Float price per key, parallel to iaps.
			/// </summary>
			public Dictionary<string, float> iap_prices = new Dictionary<string, float>{
				{"com.talrinix.game.free.spaceshipbattles.usd1", 0.99f}, 
				{"com.talrinix.game.free.spaceshipbattles.usd4", 3.99f}, 
				{"com.talrinix.game.free.spaceshipbattles.usd10",9.99f},
				{"com.talrinix.game.free.spaceshipbattles.usd25", 24.99f},
				{"com.talrinix.game.free.spaceshipbattles.usd50", 49.99f},
				{"com.talrinix.game.free.spaceshipbattles.usd75", 74.99f}
			};
			/// <summary>
			/// Integer bonus per key. Example: the fourth key pairs 800 in iaps with 24.99 here and
			/// 38 in this table.
			/// </summary>
			public Dictionary<string, int> iap_bonuses = new Dictionary<string, int>{
				{"com.talrinix.game.free.spaceshipbattles.usd1", 0},
				{"com.talrinix.game.free.spaceshipbattles.usd4", 20},
				{"com.talrinix.game.free.spaceshipbattles.usd10", 33},
				{"com.talrinix.game.free.spaceshipbattles.usd25", 38},
				{"com.talrinix.game.free.spaceshipbattles.usd50", 50},
				{"com.talrinix.game.free.spaceshipbattles.usd75", 57}
			};

			public float ffaPriceMultiplier;
			public long ffaTimer;
			public float ffaRandomAttackBoost;
			public float ffaEnemyExpMulti;
            public float ffaFriendExpMulti;
            public float ffaEnemyHardMulti;
            public float ffaFriendHardMulti;
			public float ffaFlagDmgBonus;
			public float ffaFlagHPBonus;
			public int ffaLevelRequirement;
			public int countToRecycle;
			public float recycleRefundChance;
			public float suddenStartTimer;
			public float suddenDpsIncrease;
		}
		
		/// <summary>
		/// Compares dot-separated numeric parts from left to right and returns at the first part
		/// that differs. Example: old 1.2.9 and new 1.3 stop at index 1, where 3 &gt; 2, so the
		/// result is true. Missing old parts count as 0, so 1.2 against 1.2.1 is true. Extra old
		/// parts are never read, so 1.2.1 against 1.2 is false, as are equal versions. A
		/// non-numeric part makes Convert.ToInt32 throw FormatException.
		/// </summary>
		public static bool UpdateNeeded(string oldVersion, string newVersion)
		{
			string[] oldnums = oldVersion.Split('.');
			string[] newnums = newVersion.Split('.');
			DebugWrapper.Log("new "+newVersion+" old "+oldVersion);
			
			for(int i = 0; i < newnums.Length; i++){
				int oldnum = 0;
				if(oldnums.Length > i)
					oldnum = Convert.ToInt32(oldnums[i]);
				int newnum = Convert.ToInt32(newnums[i]);
				if(newnum > oldnum)
					return true;
				else if(oldnum > newnum)
					return false;
			}
			return false;
		}

		public static void ApplyConfig(string configJSON)
		{
			ConfigData cdata = JsonConvert.DeserializeObject<ConfigData>(configJSON);
			string oldVersion = BehaviourSingleton<Settings>.Instance.applicationVersionHACK;
			string newVersion = cdata.minimumVersion;
			// Stored before the check, so the required version is saved even when the client turns
			// out to be outdated.
			PlayerPrefs.SetString("RequiredVersion", newVersion);
			bool shouldUpdate = UpdateNeeded(oldVersion, newVersion);

			// Old client
			if(shouldUpdate)
			{
				// This branch only shows the popup, so none of the settings, blueprints or modules
				// below are applied.
				BehaviourSingleton<PopupManager>.Instance.ShowOkPopup("%UPDATE_CLIENT%", "%UPDATE_CLIENT_MESSAGE%", "%QUIT_GAME%", Application.Quit);
			} 
			// Client OK
			else
			{	
				// Lists and dictionaries are assigned by reference from the parsed object and
				// replace what Settings held.
				BehaviourSingleton<Settings>.Instance.xpLimits = cdata.levelLimits;
				BehaviourSingleton<Settings>.Instance.discountsPerLevel = cdata.levelDiscounts;

				BehaviourSingleton<Settings>.Instance.freeSlots =cdata.freeSlots;
				BehaviourSingleton<Settings>.Instance.slotPrices = cdata.slotPrices;
				BehaviourSingleton<Settings>.Instance.iaps = cdata.iaps;
				BehaviourSingleton<Settings>.Instance.iap_prices = cdata.iap_prices;
				BehaviourSingleton<Settings>.Instance.iap_bonuses = cdata.iap_bonuses;

			    BehaviourSingleton<Settings>.Instance.ffaPriceMultiplier = cdata.ffaPriceMultiplier;
				BehaviourSingleton<Settings>.Instance.ffaFlagDmgBonus = cdata.ffaFlagDmgBonus;
				BehaviourSingleton<Settings>.Instance.ffaFlagHPBonus = cdata.ffaFlagHPBonus;
				BehaviourSingleton<Settings>.Instance.ffaLevelRequirement = cdata.ffaLevelRequirement;
				BehaviourSingleton<Settings>.Instance.countToRecycle = cdata.countToRecycle;
				BehaviourSingleton<Settings>.Instance.recycleRefundChance = cdata.recycleRefundChance;
				BehaviourSingleton<Settings>.Instance.suddenStartTimer = cdata.suddenStartTimer;
				BehaviourSingleton<Settings>.Instance.suddenDpsIncrease = cdata.suddenDpsIncrease;

				// Ship config
				foreach(KeyValuePair<string, ShipGridData> p in cdata.blueprints) 
				{
					ShipGridData shipdata = p.Value;
					Blueprint bp = BehaviourSingleton<BlueprintDatabase>.Instance.values.Find(b => b.name == shipdata.name);
					// Unity's Object-to-bool conversion is false when Find returns null.
					if(bp){
						bp.repairCost = shipdata.rc;
						bp.name = shipdata.name;
						bp.cost = shipdata.cst;
						bp.requiredLevel = shipdata.lr;
						bp.repairTime = shipdata.rt;
						bp.tier = shipdata.t;
						bp.baseMovementSpeed = shipdata.ms;
						bp.baseTurnSpeed = shipdata.ts;
						bp.supportShipCount = shipdata.ssc;
						bp.xpReward = shipdata.xp;
						bp.softReward = shipdata.rm;
						bp.hardCost = shipdata.hc;
						bp.hardReward = shipdata.hrm;
						bp.rerollCost = shipdata.rrc;
						bp.sellChance = shipdata.hrc;
						bp.durability = shipdata.d;
						bp.ffaPriceExtra = shipdata.ffae;

						// Mods
						bp.ApplyModData(shipdata.mData);
					}
				}
				
				// Module config loaded
				foreach(KeyValuePair<string, ModuleData> p in cdata.modules)
				{
					ModuleData m = p.Value;
					
					// Here the dictionary key is the lookup id. An unknown key logs a warning and
					// returns null, which the check below skips.
					ShipBuilding.Modules.Module mod = BehaviourSingleton<ModuleDatabase>.Instance.GetModulePrefab(p.Key);
					if(mod)
					{
						mod.moduleName = m.name;
						mod.techTreeIndex = m.i;
						mod.requiredPlayerLevel = m.rl;
						mod.size = new IntVector2(m.w, m.h);
						
						mod.armor = m.a;
						mod.reflect = m.r;
						mod.powerUsage = m.pu;
						mod.powerGeneration = m.pg;
						mod.mass = m.m;
						mod.maxHealth = m.hlt;
						
						mod.explosionDamage = m.ed;
						mod.explosionRadius = m.er;
						mod.cost = m.cst;	
						mod.hardCost = m.hcst;	
						
						
						// Each as-cast is checked on its own, so a prefab whose type belongs to
						// the hierarchy of more than one of these classes receives every matching
						// block.
						var engine = mod as ShipBuilding.Modules.Engine;
						if(engine != null)
						{
							engine.enginePower = m.ep;
							engine.turnSpeed = m.ts;
						}
						
						//Weaponsystem
						var gun = mod as ShipBuilding.Modules.Gun;
						if(gun != null)
						{
							gun.damage = m.dmg;
							gun.attackSpeed = m.ats;
							gun.fireCone = m.fc;
							gun.shootSpread = m.ss;
							gun.range = m.rng;
							// The letters cross over here: imf feeds impactForce and ip feeds
							// impactPush. rf and rp map the same way for recoil.
							gun.impactForce = m.imf;
							gun.impactPush = m.ip;
							gun.recoilForce = m.rf;
							gun.recoilPush = m.rp;
						}
						
						var laser = mod as ShipBuilding.Modules.Laser;
						if(laser != null)
						{
							laser.duration = m.msd;
						}
						
						var missile = mod as ShipBuilding.Modules.Missile;
						if(missile != null)
						{
							missile.missileExplosionRadius = m.mer;
							missile.missileCount = m.mc;
							missile.missileExplosionForce = m.mef;
							missile.missileLifetime = m.mlf;
							missile.missileSpeed = m.mspd;
							missile.missileAcceleration  = m.macc;
							missile.missileFlightJitter = m.mfj;
						}

						var shield = mod as ShipBuilding.Modules.ShieldModule;
						if(shield != null)
						{
							shield.radius = m.sr;
							shield.absorbAmount = m.sa;
							shield.regen = m.smr;
							shield.regenSpeed = m.srs;
						}

						var pierce = mod as ShipBuilding.Modules.PiercingBallistic;
						if(pierce != null)
						{
							pierce.damageDropOff = m.ddo;
						}

						var afterburner = mod as ShipBuilding.Modules.AfterBurner;
						if(afterburner != null)
						{
							afterburner.Duration = m.dur;
							afterburner.Cd = m.cd;
							afterburner.Deadcone = m.dc;
							afterburner.MovementBoost = m.mvmb;
							afterburner.TurnBoost = m.tb;
						}

						var pointdefense = mod as ShipBuilding.Modules.PointDefense;
						if(pointdefense != null)
						{
							pointdefense.Radius = m.pdr;
							// pdmnc feeds the mine chance and pdmsc the missile chance.
							pointdefense.ShootDownChanceMine = m.pdmnc;
							pointdefense.ShootDownChanceMissile = m.pdmsc;
							pointdefense.ShootDownChanceTorpedo = m.pdtc;
							pointdefense.ShootDelay = m.pdd;
						}
					}
				}
			}
		}
	}
	

	/// <summary>
	/// Name and hard-currency price of one mod, as built by Blueprint.GetModData and read by
	/// ApplyModData.
	/// </summary>
	public class ModData{
		public string name;
		public int hardPrice;
	}
}

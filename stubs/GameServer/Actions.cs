// Stands in for the game's server: its answer to each request, computed from the player's state, the request and
// the game data (prices, rewards, level limits).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		JObject Answer(Player p, string action, JObject q)
		{
			switch (action)
			{
				case "login":
					JObject login = Add(Result(p), new { p.id, config = m_config, player = new { p.nickname, p.playerLevel, p.playerExperience, p.softCurrency, p.hardCurrency, p.rating, p.techUnlocks, p.FFAShips, FFATimer = Math.Max(0, p.ffaEnd - Now) }, p.retention, p.achievements });
					p.retention = new List<JObject>();
					return login;
				case "nickname":
					string nickname = (string)q["nickname"];
					bool taken = m_players.Values.Any(o => o != p && string.Equals(o.nickname, nickname, StringComparison.OrdinalIgnoreCase));
					p.nickname = taken ? p.nickname : nickname;
					return Result(p, taken ? "Name already taken!" : null);
				case "ships":
					return Add(Result(p), new
					{
						ships = p.slots.Select(s => SlotJson(p, s)),
						timers = Enumerable.Range(0, p.slots.Count).ToDictionary(i => i, i => Math.Max(0, p.slots[i].repairEnd - Now)),
						durabilities = Enumerable.Range(0, p.slots.Count).Where(i => p.slots[i].blueprint != null).ToDictionary(i => i, i => p.slots[i].durability)
					});
				case "upload":
					return Upload(p, p.slots[(int)q["slot"]], JObject.Parse((string)q["data"]), (bool)q["battleReady"]);
				case "buyship":
					return BuyShip(p, m_data.blueprints[(string)q["blueprint"]], (int)q["slot"], (bool)q["locked"]);
				case "sellship":
					return SellShip(p, (int)q["slot"]);
				case "repair":
					return Repair(p, p.slots[(int)q["slot"]]);
				case "buyslot":
					string slotRefusal = p.slots.Count >= 10 ? "All slots are open" : PayHard(p, m_data.slotPrices[Math.Max(0, Math.Min(p.slots.Count - m_data.freeSlots, m_data.slotPrices.Count - 1))]);
					if (slotRefusal == null)
					{
						p.slots.Add(new Slot());
					}
					return Result(p, slotRefusal);
				case "tech":
					string tech = (string)q["tech"];
					ModuleData m = m_data.modules[tech];
					string techRefusal = p.techUnlocks.Contains(tech) ? "Already unlocked" : p.playerLevel < m.rl ? "Requires level " + m.rl : Pay(p, m.cst, Ceil(m.hcst * Short(p, m.cst)));
					if (techRefusal == null)
					{
						p.techUnlocks.Add(tech);
					}
					return Result(p, techRefusal);
				case "battle":
					return FetchBattle(p, (int)q["slot"], (bool)q["practice"], (bool)q["reroll"]);
				case "reward":
					return Reward(p, JObject.Parse((string)q["replay"]));
				case "buyffa":
					return BuyFFAShip(p, m_data.blueprints[(string)q["blueprint"]]);
				case "ffa":
					return FreeForAll(p);
				case "fblogin":
					p.friends = q["friends"].ToObject<List<string>>();
					return Add(Result(p), new { p.id, friends = m_players.Values.Where(o => p.friends.Contains(o.fbId)).Select(o => new { o.nickname, o.rating }) });
				case "leaderboard":
					return Add(Result(p), new { leaderboard = m_players.Values.Where(o => o.nickname != "default").OrderByDescending(o => o.rating).Take(50).Select(o => new { o.nickname, o.rating }) });
				case "daily":
					// The day's reward of the daily quest (dailyReward of the game data), once a day.
					JToken daily = m_config["dailyReward"];
					long today = Now / 86400;
					string dailyRefusal = p.dailyDay == today ? "Already rewarded today" : null;
					if (dailyRefusal == null)
					{
						p.dailyDay = today;
						p.softCurrency += (int)daily["softGain"];
						p.hardCurrency += (int)daily["hardGain"];
						AddExperience(p, (long)daily["experienceGain"]);
					}
					return Add(Result(p, dailyRefusal), daily);
				case "achievements":
					p.achievements = (string)q["data"];
					return Result(p);
				case "bundle":
					// No store here to verify a receipt with, so no purchase is credited.
					return Add(Result(p, "The purchase could not be verified"), new { bundle = (string)q["sku"], playerCancel = false });
				default:
					return Result(p, "Unknown request " + action);
			}
		}

		// The uploaded ships must be of the blueprints bought into the slot.
		JObject Upload(Player p, Slot s, JObject data, bool battleReady)
		{
			string main = (string)data["main"], support = (string)data["support"] ?? "";
			if (s.blueprint == null || ShipBlueprint(main) != s.blueprint || ShipBlueprint(support) != ShipBlueprint(s.support))
			{
				return Result(p, "This is not the ship of the slot");
			}
			s.main = main;
			s.support = support;
			s.ready = battleReady;
			return Result(p);
		}

		// Soft price (topped up with hard currency), or a locked ship's hard price; the new ship is empty.
		JObject BuyShip(Player p, BlueprintData bp, int slot, bool locked)
		{
			string refusal = bp.lr < 0 ? "This ship is not for sale"
				: slot < 0 || slot >= p.slots.Count ? "No such slot"
				: locked ? PayHard(p, bp.hc)
				: p.playerLevel < bp.lr ? "Requires level " + bp.lr
				: Pay(p, bp.cst, Ceil(bp.hc * (1f - Discount(p, bp.lr)) * Short(p, bp.cst)));
			if (refusal == null)
			{
				p.slots[slot] = new Slot { blueprint = bp.name, main = Ship(bp.name, new JArray()), support = bp.sname == null ? "" : Ship(bp.sname, new JArray()), durability = bp.d };
			}
			return Result(p, refusal);
		}

		// A trade: the ship's modules go for the blueprint's hard reward, once a battle has made it tradable.
		JObject SellShip(Player p, int slot)
		{
			Slot s = p.slots[slot];
			if (!s.canSell)
			{
				return Result(p, "This ship can't be traded now");
			}
			p.hardCurrency += m_data.blueprints[s.blueprint].hrm;
			Empty(s);
			return Result(p);
		}

		// The slot keeps its hull: the blueprint's ships with no modules, not battle-ready and not for sale.
		static void Empty(Slot s)
		{
			s.main = Ship(s.blueprint, new JArray());
			s.support = s.support == "" ? "" : Ship(ShipBlueprint(s.support), new JArray());
			s.ready = s.canSell = false;
		}

		// The repair cost falls with the time left of the blueprint's repair time.
		JObject Repair(Player p, Slot s)
		{
			BlueprintData bp = m_data.blueprints[s.blueprint];
			int cost = Ceil(bp.rc * Math.Max(0, s.repairEnd - Now) / (bp.rt * 60f));
			string refusal = PayHard(p, cost);
			if (refusal == null)
			{
				s.repairEnd = 0;
				s.durability = bp.d;
			}
			return Add(Result(p, refusal), new { hardUsed = refusal == null ? cost : 0, softUsed = 0 });
		}

		// The enemy: another player's battle-ready ship of a near level, or one made from the blueprints for the player's level.
		JObject FetchBattle(Player p, int slot, bool practice, bool reroll)
		{
			Slot s = p.slots[slot];
			if (s.blueprint == null || s.repairEnd != 0)
			{
				return Result(p, s.blueprint == null ? "No ship in this slot" : "The ship is being repaired");
			}
			BlueprintData bp = m_data.blueprints[s.blueprint];
			string refusal = reroll ? PayHard(p, bp.rrc) : null;
			if (refusal != null)
			{
				return Result(p, refusal);
			}
			List<Battle> stored = (from o in m_players.Values
				where o != p
				from i in Enumerable.Range(0, o.slots.Count)
				where o.slots[i].ready && Math.Abs(m_data.blueprints[o.slots[i].blueprint].lr - bp.lr) <= 1
				select new Battle { slot = slot, blueprint = o.slots[i].blueprint, owner = o.id, ownerSlot = i, rating = o.rating }).ToList();
			int pick = m_random.Next(stored.Count + 1);
			Battle battle;
			string enemy;
			if (pick < stored.Count)
			{
				battle = stored[pick];
				Player owner = m_players[battle.owner];
				enemy = SlotJson(owner, owner.slots[battle.ownerSlot]);
			}
			else
			{
				BlueprintData[] near = m_data.blueprints.Values.Where(b => b.lr > 0 && b.lr <= p.playerLevel && Math.Abs(b.lr - bp.lr) <= 1).ToArray();
				BlueprintData e = near.Length > 0 ? near[m_random.Next(near.Length)] : bp;
				battle = new Battle { slot = slot, blueprint = e.name, rating = Math.Max(0, p.rating + m_random.Next(-100, 101)) };
				enemy = JsonConvert.SerializeObject(new { main = MakeShip(e, p.playerLevel), support = e.sname == null ? "" : MakeShip(m_data.blueprints[e.sname], p.playerLevel), playerName = m_data.npcNames[m_random.Next(m_data.npcNames.Count)], battle.rating, mods = 0, canSell = false });
			}
			p.battle = practice ? null : battle;
			return Add(Result(p), new { enemyJSON = enemy, rerollPrice = bp.rrc });
		}

		// Rewards of the enemy's blueprint (a loss earns a share by the cells destroyed, loot may multiply them), an Elo
		// rating change, wear of the ship (repair when worn out, emptied after countToRecycle wear-outs) and maybe a trade offer.
		JObject Reward(Player p, JObject replay)
		{
			Battle b = p.battle;
			p.battle = null;
			Slot s = b == null ? null : p.slots[b.slot];
			if (s == null || s.blueprint == null)
			{
				return Result(p, "No battle to reward");
			}
			if (ShipBlueprint((string)JObject.Parse((string)replay["enemyShip"])["main"]) != b.blueprint)
			{
				return Add(Result(p), new { cheater = true, enemyRating = b.rating });
			}
			BlueprintData enemy = m_data.blueprints[b.blueprint], own = m_data.blueprints[s.blueprint];
			LootData loot = m_data.lootData;
			bool win = (bool)replay["result"];
			float share = win ? 1f : 0.5f * Math.Min(1f, (float)replay["slotsDestroyed"] / Math.Max(1, (int)replay["tp"]));
			int soft = Ceil(enemy.rm * share * (Chance(loot.lootSoftChance) ? loot.softMultiplier : 1f));
			int xp = Ceil(enemy.xp * share * (Chance(loot.lootExpChance) ? loot.xpMultiplier : 1f));
			int hard = win && Chance(loot.lootHardChance) ? Ceil(enemy.hrm * loot.hardMultiplier) : 0;
			int change = (int)Math.Round(32 * ((win ? 1 : 0) - 1 / (1 + Math.Pow(10, (b.rating - p.rating) / 400.0))));
			p.softCurrency += soft;
			p.hardCurrency += hard;
			AddExperience(p, xp);
			p.rating = Math.Max(0, p.rating + change);
			int enemyRating = Math.Max(0, b.rating - change);
			if (b.owner != null)
			{
				Player o = m_players[b.owner];
				int oSoft = win ? 0 : own.rm / 2, oXp = win ? 0 : own.xp / 2;
				o.rating = enemyRating;
				o.softCurrency += oSoft;
				AddExperience(o, oXp);
				o.retention.Add(JObject.FromObject(new { result = !win, blueprint = own.name, slot = b.ownerSlot, rewardMoney = oSoft, rewardXP = oXp }));
			}
			bool emptied = false, sellOk = win && Chance(own.hrc);
			int refund = 0;
			s.canSell |= sellOk;
			s.durability -= win ? m_data.durabilityLossOnWin : m_data.durabilityLossOnLoss;
			if (s.durability <= 0)
			{
				s.durability = 0;
				s.repairEnd = Now + own.rt * 60;
				emptied = ++s.wornOut >= m_data.countToRecycle;
			}
			if (emptied)
			{
				refund = Chance(m_data.recycleRefundChance) ? own.hrm : 0;
				p.hardCurrency += refund;
				Empty(s);
				s.wornOut = 0;
			}
			return Add(Result(p), new { softGain = soft, hardGain = hard, experienceGain = xp, enemyRating, canSellShip = s.canSell && !emptied, sellOk, shipSellHardReward = own.hrm, shipEmptied = emptied, hardFromEmptying = refund });
		}

		// FFA price: the discounted cost times ffaPriceMultiplier plus ffaPriceExtra, topped up with hard currency.
		JObject BuyFFAShip(Player p, BlueprintData bp)
		{
			float discount = 1f - Discount(p, bp.lr);
			int price = Ceil(bp.cst * discount * m_data.ffaPriceMultiplier) + bp.ffae;
			string refusal = p.playerLevel < m_data.ffaLevelRequirement ? "Requires level " + m_data.ffaLevelRequirement
				: p.FFAShips.Count >= 9 ? "Fleet full"
				: bp.lr < 1 || bp.lr > p.playerLevel ? "This ship is not available"
				: Pay(p, price, Ceil(Ceil(bp.hc * discount * Short(p, price)) * m_data.ffaPriceMultiplier));
			if (refusal == null)
			{
				p.FFAShips.Add(bp.name);
			}
			return Result(p, refusal);
		}

		// Up to five fleets (the player's, other players' FFA fleets, made-up ones): each attacks a random other fleet,
		// every ship against a living ship of it, by level, fleet-size bonuses and chance. The player keeps what survives
		// and is rewarded for the kills (friends' ships count with the friend multipliers).
		JObject FreeForAll(Player p)
		{
			if (p.FFAShips.Count == 0 || p.ffaEnd > Now)
			{
				return Result(p, p.FFAShips.Count == 0 ? "Fleet empty" : "The arena is closed");
			}
			List<Player> owners = new List<Player> { p };
			owners.AddRange(m_players.Values.Where(o => o != p && o.FFAShips.Count > 0).OrderBy(o => m_random.Next()).Take(4));
			List<string> names = owners.Select(o => o.nickname).ToList();
			List<List<string>> fleets = owners.Select(o => o.FFAShips.ToList()).ToList();
			BlueprintData[] buyable = m_data.blueprints.Values.Where(b => b.lr > 0 && b.lr <= p.playerLevel).ToArray();
			foreach (string npc in m_data.npcNames.Except(names).OrderBy(n => m_random.Next()).Take(5 - names.Count).ToList())
			{
				names.Add(npc);
				owners.Add(null);
				fleets.Add(Enumerable.Range(0, m_random.Next(1, 10)).Select(i => buyable[m_random.Next(buyable.Length)].name).ToList());
			}
			int count = names.Count;
			int[] targets = Enumerable.Range(0, count).Select(i => (i + m_random.Next(1, count)) % count).ToArray();
			List<bool[]> alive = fleets.Select(f => f.Select(s => true).ToArray()).ToList();
			List<string> kills = new List<string>();
			float hard = 0, xp = 0;
			for (int i = 0; i < count; i++)
			{
				int t = targets[i];
				foreach (string attacker in fleets[i])
				{
					int[] living = Enumerable.Range(0, fleets[t].Count).Where(j => alive[t][j]).ToArray();
					if (living.Length == 0)
					{
						break;
					}
					int d = living[m_random.Next(living.Length)];
					BlueprintData defender = m_data.blueprints[fleets[t][d]];
					if (m_data.blueprints[attacker].lr * (1 + fleets[i].Count * m_data.ffaFlagDmgBonus) * (1 + m_data.ffaRandomAttackBoost * m_random.NextDouble()) * m_random.NextDouble()
						> defender.lr * (1 + fleets[t].Count * m_data.ffaFlagHPBonus) * m_random.NextDouble())
					{
						alive[t][d] = false;
						if (i == 0)
						{
							bool friend = owners[t] != null && p.friends.Contains(owners[t].fbId);
							kills.Add(defender.name);
							hard += defender.hrm * (friend ? m_data.ffaFriendHardMulti : m_data.ffaEnemyHardMulti);
							xp += defender.xp * (friend ? m_data.ffaFriendExpMulti : m_data.ffaEnemyExpMulti);
						}
					}
				}
			}
			for (int j = 0; j < fleets[0].Count; j++)
			{
				if (!alive[0][j])
				{
					p.FFAShips.Remove(fleets[0][j]);
				}
			}
			p.hardCurrency += Ceil(hard);
			AddExperience(p, Ceil(xp));
			p.ffaEnd = Now + m_data.ffaTimer;
			return Add(Result(p), new
			{
				replay = Enumerable.Range(0, count).Select(i => new { nickname = names[i], target = names[targets[i]], ships = fleets[i].Select((ship, j) => new { ship, alive = alive[i][j] }) }),
				destroyedByPlayer = kills,
				hardReward = Ceil(hard),
				xpReward = Ceil(xp),
				FFATimer = m_data.ffaTimer
			});
		}

		// A battle-ready ship of the blueprint: an engine, a gun, then every base cell filled with modules of the
		// level that fit it, power generation kept up with use. Positions as the game saves them (from the first base row/column).
		string MakeShip(BlueprintData bp, int level)
		{
			bool[] free = bp.g.Select((g, i) => g != 0 && (bp.modGrid == null || bp.modGrid[i] == 0)).ToArray();
			int fixX = Enumerable.Range(0, free.Length).Where(i => free[i]).Min(i => i % bp.w), fixY = Array.IndexOf(free, true) / bp.w;
			List<KeyValuePair<string, ModuleData>> usable = m_data.modules.Where(m => m.Value.rl <= level).ToList();
			List<int> cells = Enumerable.Range(0, free.Length).OrderBy(i => m_random.Next()).ToList();
			JArray modules = new JArray();
			float power = 0;
			for (int pass = 0; pass < 3; pass++)
			{
				foreach (int i in cells)
				{
					int x = i % bp.w, y = i / bp.w;
					List<KeyValuePair<string, ModuleData>> fits = usable.Where(m => Fits(bp, free, x, y, m.Value)
						&& (pass == 0 ? m.Value.kind == "Engine" : pass == 1 ? m.Value.cat == "Ballistic" || m.Value.cat == "Missile" || m.Value.cat == "Energy" : m.Value.pu <= power || m.Value.pg > 0)).ToList();
					if (power < 0 && fits.Any(m => m.Value.pg > 0))
					{
						fits = fits.Where(m => m.Value.pg > 0).ToList();
					}
					if (fits.Count == 0)
					{
						continue;
					}
					KeyValuePair<string, ModuleData> pick = fits[m_random.Next(fits.Count)];
					for (int j = 0; j < pick.Value.w * pick.Value.h; j++)
					{
						free[x + j % pick.Value.w + (y + j / pick.Value.w) * bp.w] = false;
					}
					power += pick.Value.pg - pick.Value.pu;
					modules.Add(new JObject { ["name"] = pick.Key, ["x"] = x - fixX, ["y"] = y - fixY });
					if (pass < 2)
					{
						break;
					}
				}
			}
			return Ship(bp.name, modules);
		}

		static bool Fits(BlueprintData bp, bool[] free, int x, int y, ModuleData m)
		{
			for (int j = 0; j < m.w * m.h; j++)
			{
				int cx = x + j % m.w, cy = y + j / m.w;
				if (cx >= bp.w || cy >= bp.h || !free[cx + cy * bp.w] || (bp.g[cx + cy * bp.w] & m.t) == 0)
				{
					return false;
				}
			}
			return true;
		}

		// Takes the soft price, or all the soft currency and the hard currency that covers the rest; null when paid.
		static string Pay(Player p, int soft, int hardForRest)
		{
			if (p.softCurrency >= soft)
			{
				p.softCurrency -= soft;
				return null;
			}
			if (p.hardCurrency < hardForRest)
			{
				return "Not enough currency!";
			}
			p.softCurrency = 0;
			p.hardCurrency -= hardForRest;
			return null;
		}

		static string PayHard(Player p, int hard)
		{
			if (p.hardCurrency < hard)
			{
				return "Not enough Celestium!";
			}
			p.hardCurrency -= hard;
			return null;
		}

		// The share of a soft price the player's soft currency does not cover.
		static float Short(Player p, int soft)
		{
			return 1f - (float)p.softCurrency / soft;
		}

		// The discount on a blueprint of a level below the player's.
		float Discount(Player p, int level)
		{
			int index = p.playerLevel - level - 1;
			return index < 0 ? 0f : m_data.levelDiscounts[Math.Min(m_data.levelDiscounts.Count - 1, index)];
		}

		bool Chance(float chance)
		{
			return m_random.NextDouble() < chance;
		}

		void AddExperience(Player p, long xp)
		{
			p.playerExperience += xp;
			while (p.playerLevel - 1 < m_data.levelLimits.Count && p.playerExperience >= m_data.levelLimits[p.playerLevel - 1])
			{
				p.playerExperience -= m_data.levelLimits[p.playerLevel - 1];
				p.playerLevel++;
			}
		}

		static string SlotJson(Player p, Slot s)
		{
			return JsonConvert.SerializeObject(new { s.main, s.support, playerName = p.nickname, p.rating, s.mods, s.canSell });
		}

		static string Ship(string blueprint, JArray modules)
		{
			return JsonConvert.SerializeObject(new { blueprint, modules });
		}

		static string ShipBlueprint(string ship)
		{
			return string.IsNullOrEmpty(ship) ? null : (string)JObject.Parse(ship)["blueprint"];
		}

		static JObject Add(JObject answer, object values)
		{
			answer.Merge(JObject.FromObject(values));
			return answer;
		}
	}
}

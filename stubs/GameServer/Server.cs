// Stands in for the game's server: answers the game's HTTP JSON requests (POST /<action>) from each player's
// state, kept in memory (and in the state file when one is given) and from the game data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		class GameData
		{
			public Dictionary<string, BlueprintData> blueprints;
			public Dictionary<string, ModuleData> modules;
			public List<long> levelLimits;
			public List<float> levelDiscounts;
			public int freeSlots;
			public List<int> slotPrices;
			public int durabilityLossOnWin;
			public int durabilityLossOnLoss;
			public int countToRecycle;
			public float recycleRefundChance;
			public LootData lootData;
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
			public int startSoft;
			public int startHard;
			public int startRating;
			public List<string> npcNames;
		}

		class BlueprintData
		{
			public string name;
			public string sname;
			public string category;
			public int[] g;
			public int[] modGrid;
			public int w;
			public int h;
			public int lr;
			public int cst;
			public int hc;
			public int rt;
			public int rc;
			public int xp;
			public int rm;
			public int hrm;
			public int rrc;
			public float hrc;
			public int d;
			public int ffae;
		}

		class ModuleData
		{
			public string kind;
			public string cat;
			public int t;
			public int w;
			public int h;
			public int rl;
			public int cst;
			public int hcst;
			public float pu;
			public float pg;
		}

		class LootData
		{
			public float lootHardChance;
			public float lootSoftChance;
			public float lootExpChance;
			public float hardMultiplier;
			public float softMultiplier;
			public float xpMultiplier;
		}

		class Player
		{
			public string id;
			public string fbId;
			public string nickname = "default";
			public string achievements;
			public int playerLevel = 1;
			public long playerExperience;
			public int softCurrency;
			public int hardCurrency;
			public int rating;
			public long ffaEnd;
			public long dailyDay;
			public List<string> techUnlocks;
			public List<string> FFAShips = new List<string>();
			public List<string> friends = new List<string>();
			public List<Slot> slots = new List<Slot>();
			public List<JObject> retention = new List<JObject>();
			public Battle battle;
		}

		// A shipyard slot; blueprint is null while it is empty. repairEnd: unix seconds, 0 when not repairing.
		class Slot
		{
			public string blueprint;
			public string main = "";
			public string support = "";
			public int mods;
			public bool canSell;
			public bool ready;
			public int durability;
			public int wornOut;
			public long repairEnd;
		}

		// The battle fetched last, to reward: the player's slot and the enemy (owner null for a made-up one).
		class Battle
		{
			public int slot;
			public string blueprint;
			public string owner;
			public int ownerSlot;
			public int rating;
		}

		readonly string m_stateFile;
		readonly JObject m_config;
		readonly GameData m_data;
		readonly Dictionary<string, Player> m_players = new Dictionary<string, Player>();
		readonly Random m_random = new Random();
		HttpListener m_listener;

		public string Url { get; private set; }

		public Server(string dataFile, string stateFile = null)
		{
			m_config = JObject.Parse(File.ReadAllText(dataFile));
			m_data = m_config.ToObject<GameData>();
			m_stateFile = stateFile;
			if (stateFile != null && File.Exists(stateFile))
			{
				m_players = JsonConvert.DeserializeObject<Dictionary<string, Player>>(File.ReadAllText(stateFile));
			}
		}

		public void Start(int port)
		{
			Url = "http://localhost:" + port + "/";
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(Url);
			m_listener.Start();
			Task.Run(Listen);
		}

		public void Stop()
		{
			m_listener.Close();
		}

		async Task Listen()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await m_listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				JObject answer;
				try
				{
					answer = Handle(context.Request.Url.AbsolutePath.Trim('/'), JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
				}
				catch (Exception e)
				{
					answer = new JObject { ["success"] = false, ["reason"] = e.Message };
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		JObject Handle(string action, JObject request)
		{
			lock (m_players)
			{
				Player p = FindPlayer((string)request["id"], (string)request["fbId"]);
				JObject answer;
				try
				{
					foreach (Slot slot in p.slots.Where(s => s.repairEnd != 0 && s.repairEnd <= Now))
					{
						slot.repairEnd = 0;
						slot.durability = m_data.blueprints[slot.blueprint].d;
					}
					answer = Answer(p, action, request);
				}
				catch (Exception e)
				{
					answer = Result(p, e.Message);
				}
				if (m_stateFile != null)
				{
					File.WriteAllText(m_stateFile, JsonConvert.SerializeObject(m_players));
				}
				return answer;
			}
		}

		// The player of the Facebook id when known, else of the id (a new one if unknown); the Facebook id is linked.
		Player FindPlayer(string id, string fbId)
		{
			Player p = fbId == null ? null : m_players.Values.FirstOrDefault(x => x.fbId == fbId);
			if (p == null && !m_players.TryGetValue(id, out p))
			{
				p = new Player { id = id, softCurrency = m_data.startSoft, hardCurrency = m_data.startHard, rating = m_data.startRating };
				p.techUnlocks = m_data.modules.Where(m => m.Value.cst == 0).Select(m => m.Key).ToList();
				p.slots.AddRange(Enumerable.Range(0, m_data.freeSlots).Select(i => new Slot()));
				m_players[id] = p;
			}
			p.fbId = fbId ?? p.fbId;
			return p;
		}

		// success (no reason), the reason of a refusal, and the player's totals.
		static JObject Result(Player p, string reason = null)
		{
			return new JObject { ["success"] = reason == null, ["error"] = reason != null, ["reason"] = reason, ["newSoftValue"] = p.softCurrency, ["newHardValue"] = p.hardCurrency, ["rating"] = p.rating };
		}

		static long Now
		{
			get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		}

		static int Ceil(float value)
		{
			return (int)Math.Ceiling(value);
		}
	}
}

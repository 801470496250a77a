using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using Host;
using ShipBuilding.Modules;
using UnityEngine;
using Xunit;

namespace TestsB
{
	public class ModuleRulesTests
	{
		// The game on its intro with the shipped config applied and the battle scene's effects, as a battle's start leaves them.
		static GameHost Arena()
		{
			GameHost host = Play.Boot();
			Play.Until(host, () => GameHost.Scene == "Intro");
			ConfigLoader.ApplyConfig(File.ReadAllText(Play.DataFile));
			Build.Set(BattleManager.Instance, "m_dmgMultiplier", 1f);
			Build.Add<EffectManager>();
			Build.Fill();
			return host;
		}

		// A fighter with the modules ("name@x,y") on the side, at the position, fighting the enemies; it has no engine, so it holds still.
		static Ship Fighter(int side, Vector3 at, List<Ship> enemies, params string[] modules)
		{
			Ship prefab = Build.Prefab<Ship>();
			Build.Fill();
			Ship ship = UnityEngine.Object.Instantiate(prefab);
			ship.transform.position = at;
			ship.LoadData("{\"blueprint\":\"Fighter1\",\"modules\":[" + string.Join(",", modules.Select(m =>
			{
				string[] p = m.Split('@', ',');
				return "{\"name\":\"" + p[0] + "\",\"x\":" + p[1] + ",\"y\":" + p[2] + "}";
			})) + "]}");
			ship.SetEnemies(enemies);
			ship.StartBattle(side);
			return ship;
		}

		static Module Part(Ship ship, string name, int n = 0)
		{
			return ship.GetComponentsInChildren<Module>().Where(m => m.GetKey() == name).ElementAt(n);
		}

		static float Health(Ship ship)
		{
			return ship.GetComponentsInChildren<Module>().Sum(m => m.health);
		}

		[Fact]
		public void Damage_loses_the_armor_then_the_reflected_share_and_a_destroyed_reactor_explodes_on_its_neighbours()
		{
			using (Arena())
			{
				Ship ship = Fighter(8, Vector3.zero, new List<Ship>(), "Armor1x1@0,1", "Reactor1x1@1,1", "Armor1x1@2,2");
				Module armor = Part(ship, "Armor1x1"), far = Part(ship, "Armor1x1", 1), reactor = Part(ship, "Reactor1x1");
				Assert.Equal(80f, armor.health);
				armor.reflect = 0.5f;
				ship.DealDamageToModule(armor, 13f, true);
				Assert.Equal(75f, armor.health);
				ship.DealDamageToModule(armor, 13f, false);
				Assert.Equal(65f, armor.health);
				ship.DealDamageToModule(armor, 2f, true);
				Assert.Equal(65f, armor.health);

				var destroyed = new List<Module>();
				Action<ModuleDestroyedEvent> onDestroyed = e => destroyed.Add(e.module);
				EventManager.Attach(onDestroyed);
				ship.DealDamageToModule(reactor, 29f, false);
				Assert.Empty(destroyed);
				ship.DealDamageToModule(reactor, 1f, false);
				EventManager.Detach(onDestroyed);
				Assert.Equal(new[] { reactor }, destroyed);
				Assert.Equal(2, ship.moduleCount);
				Assert.Equal(65f - (20f - 3f) * 0.5f, armor.health);
				Assert.Equal(80f - (20f - 3f), far.health);
				EngineLoop.Step();
				Assert.True(reactor == null);
			}
		}

		[Fact]
		public void A_gun_fires_after_its_attack_time_at_an_enemy_in_its_cone_and_range()
		{
			using (GameHost host = Arena())
			{
				var mine = new List<Ship>();
				var theirs = new List<Ship>();
				Ship target = Fighter(8, new Vector3(0f, 10f, 0f), mine, "Armor1x1@0,0", "Armor1x1@1,1", "Armor1x1@2,0");
				theirs.Add(target);
				mine.Add(Fighter(9, Vector3.zero, theirs, "Ballistic1x1@0,0", "Reactor1x1@1,1"));
				float full = Health(target);
				host.Step(Mathf.RoundToInt(1.7f / EngineLoop.DeltaTime));
				Assert.Equal(full, Health(target));
				host.Step(Mathf.RoundToInt(0.6f / EngineLoop.DeltaTime));
				float hit = Health(target);
				Assert.Equal(full - (6f - 3f), hit);
				foreach (Vector3 away in new[] { new Vector3(10f, -1f, 0f), new Vector3(-10f, -1f, 0f), new Vector3(0f, 16f, 0f) })
				{
					target.transform.position = away;
					host.Step(Mathf.RoundToInt(3f / EngineLoop.DeltaTime));
					Assert.Equal(hit, Health(target));
				}
				target.transform.position = new Vector3(0f, 10f, 0f);
				host.Step(2);
				Assert.Equal(hit - 3f, Health(target));
			}
		}
	}
}

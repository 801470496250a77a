/*
 * Tests battle rules without the menus or server: damage against armour, reactor blasts, a gun's
 * timing, cone and range, each weapon and defence kind, shield flashes and what becomes of
 * projectiles. Arena boots the game to its intro and adds only the config, effects and projectile
 * pool a battle needs. Fighter then places engineless ships straight into battle. Opposing ships
 * use sides 8 and 9. An enemy list is passed by reference and often filled after the ship is made,
 * so two ships can target each other. Time advances by stepping the host a number of frames worked
 * out from seconds and EngineLoop.DeltaTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using Host;
using ShipBuilding.Modules;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ModuleRulesTests
	{
		// The game on its intro with the shipped config applied and the battle scene's effects, as a battle's start leaves them.
		static GameHost Arena()
		{
			// The shipped config from Play.DataFile is applied on the intro. The damage multiplier
			// is set to 1 so the asserted numbers are raw damage, and an effect manager and a
			// projectile pool built from Scenes.Projectiles are added before Build.Fill.
			GameHost host = Play.Boot();
			Play.Until(host, () => GameHost.Scene == "Intro");
			ConfigLoader.ApplyConfig(File.ReadAllText(Play.DataFile));
			Build.Set(BattleManager.Instance, "m_dmgMultiplier", 1f);
			Build.Add<EffectManager>();
			Build.Set(Build.Add<ProjectileCache>(), "m_poolList", Scenes.Projectiles());
			Build.Fill();
			return host;
		}

		// A fighter with the modules ("name@x,y") on the side, at the position, fighting the enemies; it has no engine, so it holds still.
		static Ship Fighter(int side, Vector3 at, List<Ship> enemies, params string[] modules)
		{
			// The ship is loaded from hand-built JSON of the same shape Pilot.Ship makes, always
			// with the Fighter1 blueprint. The tests add to the enemies list after the call to
			// give the ship its targets.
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

		/// <summary>
		/// The n-th module with that key in child order; ElementAt throws when there are fewer.
		/// </summary>
		static Module Part(Ship ship, string name, int n = 0)
		{
			return ship.GetComponentsInChildren<Module>().Where(m => m.GetKey() == name).ElementAt(n);
		}

		/// <summary>
		/// Summed module health, the measure of harm in these tests; seven armour modules start at
		/// 7 × 80.
		/// </summary>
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
				// With a reflect share of 0.5 and the third argument true, what is left after
				// armour is halved: 13 - 3 = 10 becomes 5 (80 to 75). Without the flag all 10
				// lands (75 to 65). A hit of 2 is below the 3 taken off and does nothing.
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
				// The reactor survives 29 damage and is destroyed by the 30th point, raising one
				// ModuleDestroyedEvent. Its blast of 20, less 3, hits the armour at (0, 1) halved
				// by that armour's reflect (65 - 8.5). It hits the diagonal armour at (2, 2) in
				// full (80 - 17).
				ship.DealDamageToModule(reactor, 29f, false);
				Assert.Empty(destroyed);
				ship.DealDamageToModule(reactor, 1f, false);
				EventManager.Detach(onDestroyed);
				Assert.Equal(new[] { reactor }, destroyed);
				Assert.Equal(2, ship.moduleCount);
				Assert.Equal(65f - (20f - 3f) * 0.5f, armor.health);
				Assert.Equal(80f - (20f - 3f), far.health);
				// The reactor's object is gone only after one more engine step, after which its
				// reference compares equal to null.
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
				// The target sits 10 units up the y axis from the gun, on the opposing side, and
				// neither ship has an engine.
				Ship target = Fighter(8, new Vector3(0f, 10f, 0f), mine, "Armor1x1@0,0", "Armor1x1@1,1", "Armor1x1@2,0");
				theirs.Add(target);
				mine.Add(Fighter(9, Vector3.zero, theirs, "Ballistic1x1@0,0", "Reactor1x1@1,1"));
				float full = Health(target);
				// There is no shot in the first 1.7 s and one by 2.3 s: 6 damage less 3 for armour
				// takes 3 off the target.
				host.Step(Mathf.RoundToInt(1.7f / EngineLoop.DeltaTime));
				Assert.Equal(full, Health(target));
				host.Step(Mathf.RoundToInt(0.6f / EngineLoop.DeltaTime));
				float hit = Health(target);
				Assert.Equal(full - (6f - 3f), hit);
				// Beside or behind the gun at 10 units, or 16 units ahead, the target takes
				// nothing in each 3 s.
				foreach (Vector3 away in new[] { new Vector3(10f, -1f, 0f), new Vector3(-10f, -1f, 0f), new Vector3(0f, 16f, 0f) })
				{
					target.transform.position = away;
					host.Step(Mathf.RoundToInt(3f / EngineLoop.DeltaTime));
					Assert.Equal(hit, Health(target));
				}
				// Back in place, the target is hit within two frames, since the gun's attack time
				// has long passed.
				target.transform.position = new Vector3(0f, 10f, 0f);
				host.Step(2);
				Assert.Equal(hit - 3f, Health(target));
			}
		}

		// Each pair: an armoured target, 8 units in front of a fighter with the weapon and a reactor, for 7 s.
		[Fact]
		public void Each_weapon_kind_harms_or_disables_a_target_in_reach()
		{
			using (GameHost host = Arena())
			{
				string[] weapons = { "Laser1x1", "Shotgun1x1", "Missile1x1", "Torpedo1x2", "Piercing1x2", "EMP1x1", "ScrapLauncher1x1" };
				var targets = new List<Ship>();
				var shooters = new List<Ship>();
				for (int i = 0; i < weapons.Length; i++)
				{
					var mine = new List<Ship>();
					// Pairs are 60 units apart along x. Each target has seven armour modules, and
					// its enemy list gets its own shooter.
					Ship target = Fighter(8, new Vector3(60f * i, 8f, 0f), mine, "Armor1x1@0,0", "Armor1x1@2,0", "Armor1x1@0,1", "Armor1x1@1,1", "Armor1x1@2,1", "Armor1x1@0,2", "Armor1x1@2,2");
					targets.Add(target);
					shooters.Add(Fighter(9, new Vector3(60f * i, 0f, 0f), new List<Ship> { target }, weapons[i] + "@0,0", "Reactor1x1@1,1"));
					mine.Add(shooters[i]);
				}
				// The EMP's target, at index 5, is checked every frame for any module whose
				// private m_isEnabled is false, as a disable need not last to the end.
				bool disabled = false;
				for (int frame = 0; frame < Mathf.RoundToInt(7f / EngineLoop.DeltaTime); frame++)
				{
					host.Step();
					disabled |= targets[5].GetComponentsInChildren<Module>().Any(m => !(bool)Build.Get(m, "m_isEnabled"));
				}
				for (int i = 0; i < weapons.Length; i++)
				{
					if (weapons[i] == "EMP1x1")
					{
						Assert.True(disabled);
					}
					else if (weapons[i] == "ScrapLauncher1x1")
					{
						// The scrap launcher passes if an active Scrap lies within 12 units of its
						// shooter.
						Assert.Contains(Play.All<Scrap>(), scrap => scrap.gameObject.activeSelf && Vector3.Distance(scrap.transform.position, shooters[i].transform.position) < 12f);
					}
					else
					{
						// Every other weapon must have taken its target below the full 7 × 80.
						Assert.True(Health(targets[i]) < 7 * 80f, weapons[i] + " did no harm");
					}
				}
			}
		}

		// A shield behind its hull takes a gun's hits for its ship, point defence shoots down missiles, a repair bay heals, an afterburner boosts.
		[Fact]
		public void Defences_and_the_afterburner_act_in_battle()
		{
			using (GameHost host = Arena())
			{
				// Pair i puts defences[i] on a target 10 units above a shooter carrying guns[i].
				// Targets 1 and 2 are turned 180° about z; the shield target is not.
				string[] defences = { "Shield1x1@0,2", "PointDefense1x1@0,2", "RepairBay1x1@0,2" };
				string[] guns = { "Ballistic1x2@0,0", "Missile1x1@0,0", "Ballistic1x2@0,0" };
				var targets = new List<Ship>();
				for (int i = 0; i < defences.Length; i++)
				{
					var mine = new List<Ship>();
					Ship target = Fighter(8, new Vector3(60f * i, 10f, 0f), mine, "Armor1x1@0,0", "Armor1x1@2,0", "Armor1x1@2,2", "Reactor1x1@1,1", defences[i]);
					target.transform.rotation = Quaternion.Euler(0f, 0f, i == 0 ? 0f : 180f);
					targets.Add(target);
					mine.Add(Fighter(9, new Vector3(60f * i, 0f, 0f), new List<Ship> { target }, guns[i], "Reactor1x1@1,1"));
				}
				// A shoot-down chance of 1 makes every missile in reach a sure kill for the point
				// defence.
				targets[1].GetComponentInChildren<PointDefense>().ShootDownChanceMissile = 1f;
				var far = new List<Ship>();
				// Unlike the other ships, the afterburner ship has an engine, and it has a far
				// target at 40 units left and 30 up.
				Ship burner = Fighter(9, new Vector3(-100f, 0f, 0f), far, "Ballistic1x1@0,0", "Reactor1x1@1,1", "Engine1x1@1,2", "AfterBurner1x1@2,2");
				far.Add(Fighter(8, new Vector3(-140f, 30f, 0f), new List<Ship> { burner }, "Armor1x1@0,0"));
				// One of the point defence ship's own missiles, at rest in its range, does not keep it from the incoming ones.
				var own = (ShipBuilding.Projectiles.Missile)ProjectileCache.Instance.Spawn((ShipBuilding.Projectiles.Projectile)Build.Get(ModuleDatabase.Instance.GetModulePrefab("Missile1x1"), "m_missilePrefab"));
				own.SetSide(8);
				own.SetTarget(burner);
				own.aliveTime = 100f;
				own.transform.position = new Vector3(60f, 8f, 0f);
				float full = Health(targets[0]);
				float last = Health(targets[2]);
				bool healed = false, beamed = false, boosted = false;
				// Over 8 s, each frame notes a heal (target 2's health above the last frame's),
				// any active LaserEffect and a positive boost time.
				for (int frame = 0; frame < Mathf.RoundToInt(8f / EngineLoop.DeltaTime); frame++)
				{
					host.Step();
					healed |= Health(targets[2]) > last;
					last = Health(targets[2]);
					beamed |= Play.All<LaserEffect>().Any(beam => beam.gameObject.activeSelf);
					boosted |= (float)Build.Get(burner, "m_boostTime") > 0f;
				}
				// The shield target's modules must be untouched while the shield's health has
				// dropped below 60.
				Assert.Equal(full, Health(targets[0]));
				Assert.True(targets[0].GetComponentInChildren<EnergyShield>().health < 60f);
				Assert.True(beamed);
				Assert.True(healed);
				Assert.True(boosted);
			}
		}

		// A shield that was shown (updated) before its battle starts flashes where it is hit in the battle.
		[Fact]
		public void A_shield_shown_before_the_battle_flashes_its_hits_in_it()
		{
			using (GameHost host = Arena())
			{
				Ship ship = UnityEngine.Object.Instantiate(Build.Prefab<Ship>());
				ship.LoadData("{\"blueprint\":\"Fighter1\",\"modules\":[{\"name\":\"Shield1x1\",\"x\":1,\"y\":1}]}");
				// One step between LoadData and StartBattle shows the shield before its battle. A
				// flash at the shield's own centre must then set _Point1R to 0.9.
				host.Step();
				ship.SetEnemies(new List<Ship>());
				ship.StartBattle(8);
				EnergyShield shield = ship.GetComponentInChildren<EnergyShield>();
				shield.FlashPosition(shield.transform.position);
				Assert.Equal(0.9f, shield.GetComponent<SpriteRenderer>().material.GetFloat("_Point1R"));
			}
		}

		// A piercing shot spent on one ship's armour stops there; a torpedo whose target is destroyed in flight goes off.
		[Fact]
		public void A_spent_piercing_shot_stops_and_a_torpedo_without_its_target_goes_off()
		{
			using (GameHost host = Arena())
			{
				var mine = new List<Ship>();
				Ship front = Fighter(8, Vector3.zero, mine, "Armor1x1@0,1", "Armor1x1@1,1", "Armor1x1@2,1");
				Ship behind = Fighter(8, new Vector3(6f, 0f, 0f), mine, "Reactor1x1@0,1", "Reactor1x1@1,1", "Reactor1x1@2,1");
				mine.Add(Fighter(9, new Vector3(-10f, 0f, 0f), new List<Ship> { front }, "Piercing1x2@0,0", "Reactor1x1@1,1"));
				// The piercing ship at (-10, 0) is turned -90° about z, so its +y side faces +x
				// along the row: front armour at the origin, then reactors at (6, 0).
				mine[0].transform.rotation = Quaternion.Euler(0f, 0f, -90f);
				Ship target = Fighter(8, new Vector3(0f, 40f, 0f), mine, "Armor1x1@1,1");
				mine.Add(Fighter(9, new Vector3(0f, 24f, 0f), new List<Ship> { target }, "Torpedo1x2@0,0", "Reactor1x1@1,1"));
				Play.Until(host, () => Play.All<ShipBuilding.Projectiles.Torpedo>().Any());
				// The torpedo's target is destroyed once the first torpedo exists, and after 7 s
				// no torpedo may remain.
				UnityEngine.Object.Destroy(target.gameObject);
				host.Step(Mathf.RoundToInt(7f / EngineLoop.DeltaTime));
				// The front armour is harmed, but the reactors behind it keep their full 3 × 30.
				Assert.True(Health(front) < 3 * 80f);
				Assert.Equal(3 * 30f, Health(behind));
				Assert.Empty(Play.All<ShipBuilding.Projectiles.Torpedo>());
			}
		}
	}
}

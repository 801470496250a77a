/*
 * Drives Ship through the shipyard and battle flow and checks its rules. The first test covers
 * placement checks, build faults, save and load, undo and cancel, and hard cost on the yard's
 * first ship. The second test covers damage routing and the end of a live battle. The third covers
 * state chaining in ShipMovementManager. Game state comes from Pilot.Returning scopes that the
 * using blocks dispose, and private fields are read through Build.Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Host;
using ShipBuilding.Modules;
using UI;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The rules of Ship as the shipyard's handlers and BattleManager drive it.
	public class ShipRulesTests
	{
		/// <summary>
		/// Instantiates a fresh copy of the named prefab and keys it by the same name, so each call
		/// gives a separate module object.
		/// </summary>
		static Module New(string name)
		{
			Module module = UnityEngine.Object.Instantiate(ModuleDatabase.Instance.GetModulePrefab(name));
			module.SetKey(name);
			return module;
		}

		/// <summary>
		/// First throws if no cell has that grid position; the result is null when the cell holds
		/// no module, as the battle test checks after a kill.
		/// </summary>
		static Module At(Ship ship, int x, int y)
		{
			return ship.GetComponentsInChildren<ShipCell>().First(c => c.GridPosition.x == x && c.GridPosition.y == y).GetModule();
		}

		[Fact]
		public void Placement_faults_undo_cancel_save_load_and_the_hard_cost_of_a_soft_shortfall_on_a_fighter()
		{
			using (Pilot.Returning(new { playerLevel = 3 }, new { }))
			{
				ShipyardUI yard = GameHost.Find<ShipyardUI>();
				Ship ship = yard.GetShip(0);
				Module gun = New("Ballistic1x1"), engine = New("Engine1x1"), twin = New("Ballistic1x2");
				// Nothing is placed yet, so these Invalid results come from the ship's cells or
				// the module's kind; BlockedByOthers appears only once a module is in the way.
				Assert.Equal(Ship.ModulePlacement.Valid, ship.CanPlace(0, 0, 1, 1, gun));
				Assert.Equal(Ship.ModulePlacement.Valid, ship.CanPlace(2, 0, 1, 2, twin));
				Assert.Equal(Ship.ModulePlacement.Valid, ship.CanPlace(1, 2, 1, 1, engine));
				Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(1, 0, 1, 1, gun));
				Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(3, 0, 1, 1, gun));
				Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(-1, 1, 1, 1, gun));
				Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(2, 2, 1, 2, twin));
				Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(0, 0, 1, 1, engine));
				Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(0, 1, 1, 2, twin));
				// Assert.Equal compares the fault sequence element by element, so the order of
				// faults is part of the rule.
				Assert.Equal(new[] { Ship.BuildFaults.NoGuns, Ship.BuildFaults.NoEngine, Ship.BuildFaults.NotFull }, ship.GetBattleFaults());

				// This snapshot of the empty ship is the baseline for both the clear check and the
				// first cancel.
				string empty = ship.GetShipSaveData();
				ship.PlaceModule(0, 0, gun, true);
				Assert.Equal(Ship.ModulePlacement.BlockedByOthers, ship.CanPlace(0, 0, 1, 2, twin));
				// With one gun placed, NoGuns gives way to NoPower at the head of the list.
				Assert.Equal(new[] { Ship.BuildFaults.NoPower, Ship.BuildFaults.NoEngine, Ship.BuildFaults.NotFull }, ship.GetBattleFaults());
				ship.ClearModules(0, 0, 1, 2);
				Assert.Equal(empty, ship.GetShipSaveData());

				Play.Place(ship, Play.FullFighter);
				Assert.Equal(Ship.BuildFaults.Valid, ship.IsBattleReady());
				string full = ship.GetShipSaveData();
				// The copy is built from the yard's private prefab field and must save identically
				// once loaded.
				Ship copy = UnityEngine.Object.Instantiate((Ship)Build.Get(yard, "m_shipPrefab"));
				copy.LoadData(full);
				Assert.Equal(full, copy.GetShipSaveData());
				Assert.Equal(ship.GetModuleCounts(), copy.GetModuleCounts());
				Assert.True(copy.isValid);

				// Before SetCurrentAsOriginal the original is the empty ship, so the cancel below
				// discards all placements and the undo history.
				ship.Undo();
				ship.Undo();
				Assert.Equal(Play.FullFighter.Length - 2, ship.moduleCount);
				Assert.True(ship.HasUndos());
				ship.CancelChanges();
				Assert.Equal(empty, ship.GetShipSaveData());
				Assert.False(ship.HasUndos());
				Play.Place(ship, Play.FullFighter);
				// Marking the full fighter as original makes ClearAllModules followed by
				// CancelChanges restore it.
				ship.SetCurrentAsOriginal();
				ship.ClearAllModules();
				ship.CancelChanges();
				Assert.Equal(full, ship.GetShipSaveData());

				// The cost falls as the argument rises: 0 gives 8, 125 gives 4 and 250 gives 0.
				Assert.Equal(8, ship.GetHardCost(0));
				Assert.Equal(4, ship.GetHardCost(125));
				Assert.Equal(0, ship.GetHardCost(250));
			}
		}

		[Fact]
		public void Damage_reaches_the_module_of_the_cell_or_the_closest_and_the_last_gun_lost_ends_the_battle_for_that_side()
		{
			using (GameHost host = Pilot.Returning(null, new { modules = Play.FullFighter }))
			{
				ServerManager.Instance.UseLocalEnemies = true;
				var destroyed = new List<Module>();
				var won = new List<BattleManager.BattleWonEvent>();
				var lost = new List<BattleManager.ShipDestroyedEvent>();
				Action<ModuleDestroyedEvent> onDestroyed = e => destroyed.Add(e.module);
				Action<BattleManager.BattleWonEvent> onWon = won.Add;
				Action<BattleManager.ShipDestroyedEvent> onLost = lost.Add;
				EventManager.Attach(onDestroyed);
				EventManager.Attach(onWon);
				EventManager.Attach(onLost);
				Pilot.Tap(host, "battleButton");
				Play.Until(host, () => GameHost.Press("FightButton"));
				Play.Until(host, () => Play.All<Ship>().Count(s => s.isInBattle) == 2);
				Ship enemy = Play.All<Ship>().Single(s => s.side == BattleManager.ENEMY_SIDE);
				Module left = At(enemy, 0, 0), right = At(enemy, 2, 0), armor = At(enemy, 0, 1);
				float health = left.health;
				// Cell (-1, 0) is off the grid, yet the damage reaches the module at (0, 0); with
				// false nothing is taken, and by default only the 5 above armor is taken.
				enemy.DealDamageAt(left.armor + 5f, new IntVector2(-1, 0), false);
				Assert.Equal(health, left.health);
				enemy.DealDamageAt(left.armor + 5f, new IntVector2(-1, 0));
				Assert.Equal(health - 5f, left.health);
				enemy.DealDamageAt(armor.armor + 5f, new IntVector2(0, 1));
				Assert.Equal(health - 5f, left.health);
				Assert.Equal(armor.maxHealth - 5f, armor.health);

				// The module is destroyed and its cell emptied, but no win is raised while the gun
				// at (2, 0) remains.
				enemy.DealDamageAt(10000f, new IntVector2(0, 0));
				Assert.Equal(new[] { left }, destroyed);
				Assert.Null(At(enemy, 0, 0));
				Assert.Empty(won);
				enemy.DealDamageAt(10000f, new IntVector2(2, 0));
				Assert.Equal(new[] { left, right }, destroyed);
				Assert.Single(won);
				Assert.True(BattleManager.Instance.PlayerWonLastMatch);
				Assert.True(enemy.isGameOver);
				// The wait allows up to 30 for the ShipDestroyedEvent.
				Play.Until(host, () => lost.Count == 1, 30f);
				Assert.Equal(Play.FullFighter.Length, destroyed.Count);
				// Detaching keeps later tests from feeding these lists.
				EventManager.Detach(onDestroyed);
				EventManager.Detach(onWon);
				EventManager.Detach(onLost);
			}
		}

		// A state that completes goes on to its chained state, which starts afresh each time it is chained to.
		[Fact]
		public void A_completed_movement_state_goes_on_to_its_chained_state_entered_afresh()
		{
			// The chained state completes only once its data's time passes 0.05; it has no
			// successor.
			var chained = new ShipMovementState(null, d => d.time > 0.05f);
			var movement = new ShipMovementManager();
			movement.AddState(0f, 180f, 0f, 100f, new ShipMovementState(chained, d => true));
			for (int frame = 1; frame <= 6; frame++)
			{
				movement.Update(null, null, 0f, 1f);
				if (frame % 3 == 0)
				{
					Assert.Same(chained, Build.Get(movement, "m_currentState"));
					Assert.False(chained.isComplete);
				}
			}
		}
	}
}

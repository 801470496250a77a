/*
 * Checks the game's rules one at a time: localized lookup, version-gated config loading, blueprint
 * grids and outlines, level, discount and slot-price bounds, event dispatch, singleton choice and
 * league lookup. Three tests boot the host with Play.Boot so the singletons they call exist; the
 * rest call statics or build objects directly. Static values a test reads, such as the level, the
 * experience or the league list, are set in that test first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Data;
using Newtonsoft.Json.Linq;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Xunit;

namespace Tests
{
	public class RulesTests
	{
		class Ping : EventManager.IEvent
		{
		}

		class Solo : BehaviourSingleton<Solo>
		{
		}

		[Fact]
		public void Localizer_cuts_the_key_out_falls_back_to_English_then_the_key_and_refreshes_texts_on_a_switch()
		{
			using (Play.Boot())
			{
				Text label = new GameObject("Label").AddComponent<Text>();
				label.text = "%YES%";
				label.gameObject.AddComponent<TextLocalizer>();
				Assert.Equal("Yes", label.text);
				Localizer.Instance.SwitchLocale("ru");
				// The label is not touched after the switch, so SwitchLocale itself refreshes live
				// localized texts.
				Assert.Equal("Да", label.text);
				// Only the key's translation comes back, without the text around it; an id with no
				// entry and a lone percent sign pass through unchanged.
				Assert.Equal("Да", Localizer.Instance.Convert("Answer: %YES% !"));
				Assert.Equal("OK", Localizer.Instance.Convert("%OK%"));
				Assert.Equal("%NO_SUCH_ID%", Localizer.Instance.Convert("%NO_SUCH_ID%"));
				Assert.Equal("50% off", Localizer.Instance.Convert("50% off"));
				Localizer.Instance.SwitchLocale();
				Assert.Equal("en", Localizer.Instance.GetActiveLocale());
				Assert.Equal("Yes", label.text);
			}
		}

		[Fact]
		public void Config_from_the_shipped_data_sets_module_and_blueprint_numbers_unless_the_client_is_older()
		{
			// UpdateNeeded(a, b) is true only when b is higher, with parts compared as numbers:
			// 1.9 against 1.10 is 9 < 10, and a missing part counts lower, so 1 needs 1.0.1 while
			// 1.0.1 does not need 1.0.
			Assert.True(ConfigLoader.UpdateNeeded("1.0.0", "1.0.1"));
			Assert.True(ConfigLoader.UpdateNeeded("1.9", "1.10"));
			Assert.True(ConfigLoader.UpdateNeeded("1", "1.0.1"));
			Assert.False(ConfigLoader.UpdateNeeded("2.0", "1.9.9"));
			Assert.False(ConfigLoader.UpdateNeeded("1.0.0", "1.0.0"));
			Assert.False(ConfigLoader.UpdateNeeded("1.0.1", "1.0"));
			using (Play.Boot())
			{
				JObject data = Play.Shipped;
				string json = File.ReadAllText(Play.DataFile);
				var gun = (Gun)ModuleDatabase.Instance.GetModulePrefab("Ballistic1x2");
				Blueprint frigate = BlueprintDatabase.Instance.GetBlueprint("Frigate1");
				// At 0.9 the data is refused: the gun keeps its unconfigured damage of 0 and an
				// update popup shows.
				Settings.Instance.applicationVersionHACK = "0.9";
				ConfigLoader.ApplyConfig(json);
				Assert.Equal(0f, gun.damage);
				Assert.Equal(Localizer.Instance.Convert("%UPDATE_CLIENT%"), Play.All<GenericPopup>().Single().title);
				Settings.Instance.applicationVersionHACK = "1.0.0";
				ConfigLoader.ApplyConfig(json);
				Assert.Equal((float)data["modules"]["Ballistic1x2"]["dmg"], gun.damage);
				Assert.Equal((float)data["modules"]["Ballistic1x2"]["rng"], gun.range);
				Assert.Equal((int)data["blueprints"]["Frigate1"]["cst"], frigate.cost);
				Assert.Equal(data["slotPrices"].ToObject<List<int>>(), Settings.Instance.slotPrices);
				// An unknown blueprint put first does not stop the rest of the load: the damage of
				// 7 still arrives in the same prefab.
				data["blueprints"].First.AddBeforeSelf(new JProperty("Gone", new JObject { ["name"] = "Gone" }));
				data["modules"]["Ballistic1x2"]["dmg"] = 7;
				ConfigLoader.ApplyConfig(data.ToString());
				Assert.Equal(7f, gun.damage);
			}
		}

		[Fact]
		public void Blueprint_grid_of_an_L_shape()
		{
			// The grid is row-major, index y * width + x: row 0 is full and column 0 is full, an L
			// of 5 filled cells; (0,2) is index 6, a Gun, and (1,1) is index 4, empty.
			var bp = ScriptableObject.CreateInstance<Blueprint>();
			bp.width = 3;
			bp.height = 3;
			bp.grid = new ModuleTypes[] { ModuleTypes.Gun, ModuleTypes.Defence, ModuleTypes.Engine, ModuleTypes.Gun, 0, 0, ModuleTypes.Gun, 0, 0 };
			Assert.Equal(5, bp.size);
			Assert.True(bp.IsValid(0, 2));
			Assert.True(bp.IsValid(2, 0));
			Assert.False(bp.IsValid(1, 1));
			Assert.False(bp.IsValid(3, 0));
			Assert.False(bp.IsValid(0, -1));
			// (0.5, 1.5) falls in cell (0,1), index 1 * 3 + 0 = 3.
			Assert.Equal(3, ArrayUtil.GetIndex(0.5f, 1.5f, 3f, 3f));
			List<Vector2> outline = bp.BuildCollisionPointList();
			var corners = new[] { new Vector2(0, 0), new Vector2(3, 0), new Vector2(3, 1), new Vector2(1, 1), new Vector2(1, 3), new Vector2(0, 3) };
			// The outline's corners in turn; a point left on the last straight side adds no corner.
			Assert.Equal(corners, outline.GetRange(0, 6));
			Assert.All(outline.GetRange(6, outline.Count - 6), p => Assert.Equal(0f, p.x));
		}

		[Fact]
		public void Settings_bound_levels_discounts_and_slot_prices_to_their_lists()
		{
			using (Play.Boot())
			{
				Settings settings = Settings.Instance;
				settings.xpLimits = new List<long> { 100, 300 };
				settings.discountsPerLevel = new List<float> { 0.1f, 0.5f };
				settings.freeSlots = 2;
				settings.slotPrices = new List<int> { 50, 80 };
				PlayerData.playerLevel = 1;
				PlayerData.playerExperience = 0;
				// 450 points: 100 leave level 1, 300 leave level 2 and 50 remain; with two limits
				// level 3 is the top, so a million more keeps it there.
				PlayerData.AddExperience(450);
				Assert.Equal(3, PlayerData.playerLevel);
				Assert.Equal(50, PlayerData.playerExperience);
				PlayerData.AddExperience(1000000);
				Assert.Equal(3, PlayerData.playerLevel);

				var bp = ScriptableObject.CreateInstance<Blueprint>();
				// The player is at level 3: a required level of 3 or 5 pays the full 100, one
				// level below takes the first discount for 90, and thirteen below is capped at the
				// last, 0.5 off for 50.
				int HardFor(int level)
				{
					bp.requiredLevel = level;
					return MathUtil.ShipPriceSoftToHardWithDiscount(bp, 0, 1000, 100);
				}
				Assert.Equal(100, HardFor(3));
				Assert.Equal(100, HardFor(5));
				Assert.Equal(90, HardFor(2));
				Assert.Equal(50, HardFor(-10));

				// The method is not public, so it is reached by reflection; 1 gives the first
				// price, 3 the second, and 9, past the list, stays on the last.
				MethodInfo slotCost = typeof(Settings).GetMethod("GetNextSlotCost", BindingFlags.Instance | BindingFlags.NonPublic);
				Assert.Equal(50, slotCost.Invoke(settings, new object[] { 1 }));
				Assert.Equal(80, slotCost.Invoke(settings, new object[] { 3 }));
				Assert.Equal(80, slotCost.Invoke(settings, new object[] { 9 }));
			}
		}

		[Fact]
		public void Events_go_by_runtime_type_over_the_handlers_of_the_send_and_detach_twice_harmlessly()
		{
			var got = new List<string>();
			Action<Ping> third = e => got.Add("third");
			Action<Ping> second = e => got.Add("second");
			Action<Ping> first = null;
			first = e =>
			{
				got.Add("first");
				EventManager.Detach(first);
				EventManager.Attach(third);
			};
			EventManager.Attach(first);
			EventManager.Attach(second);
			EventManager.IEvent ping = new Ping();
			// Handlers are found by the runtime type, as the variable is typed as the interface;
			// third, attached during this send, only runs in the next one, so the handler list is
			// taken when a send starts.
			EventManager.Send(ping);
			Assert.Equal(new[] { "first", "second" }, got);
			EventManager.Send(new Ping());
			Assert.Equal(new[] { "first", "second", "second", "third" }, got);
			// Detaching twice, or detaching a handler never attached, throws nothing, and the next
			// send adds no entry.
			EventManager.Detach(second);
			EventManager.Detach(second);
			EventManager.Detach(third);
			EventManager.Detach<Localizer.LocalizeTextsEvent>(e => got.Add("never"));
			EventManager.Send(new Ping());
			Assert.Equal(4, got.Count);

			EngineLoop.Reset();
			new GameObject("UnitTests").AddComponent<UnitTests>();
			EngineLoop.Step();
			// First's object is made before Second's, but Second gets its Solo first and keeps
			// Instance.
			EngineLoop.SceneBuilders["Twice"] = () =>
			{
				GameObject first = new GameObject("First");
				new GameObject("Second").AddComponent<Solo>();
				first.AddComponent<Solo>();
			};
			UnityEngine.SceneManagement.SceneManager.LoadScene("Twice");
			EngineLoop.Run(0.1f);
			EngineLoop.SceneBuilders.Remove("Twice");
			Assert.Equal("Second", Solo.Instance ? Solo.Instance.name : null);
			EngineLoop.Reset();
		}

		[Fact]
		public void League_of_a_rating_from_the_shipped_leagues()
		{
			PlayerData.leagueData = Play.Shipped["leagues"].ToObject<List<PlayerData.LeagueData>>();
			// -1 is below every league; the shipped second league starts at 1100, and 99999 lands
			// in the eighth.
			Assert.Null(PlayerData.GetLeagueForRating(-1));
			Assert.Equal("%ACHIEVEMENT_L1%", PlayerData.GetLeagueForRating(1099).name);
			Assert.Equal("%ACHIEVEMENT_L2%", PlayerData.GetLeagueForRating(1100).name);
			Assert.Equal("%ACHIEVEMENT_L8%", PlayerData.GetLeagueForRating(99999).name);
		}
	}
}

/*
 * Drives whole screens as a player would: the first-time flow across three sessions sharing one
 * data folder, an unpaid shop purchase, and the social leaderboard built from the server's
 * players. Each using block is one session; later ones pass the first session's DataPath so they
 * resume from the prefs and server state it left. Fight is the shared battle round trip: it
 * listens for the reward event, plays with Play.Battle until one arrives, checks the result popup
 * and returns to an open shipyard.
 */
using System;
using System.Linq;
using Host;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Xunit;
using FlowState = FirstTimeFlow.FlowState;

namespace Tests
{
	public class ScreensTests
	{
		[Fact]
		public void First_time_flow_leads_a_new_player_step_by_step_and_a_finished_flow_stays_done()
		{
			string data;
			using (GameHost host = Play.Menu())
			{
				data = host.DataPath;
				FirstTimeFlow flow = FirstTimeFlow.Instance;
				Assert.Equal(FlowState.BuyFree, flow.GetCurrentState());
				// While the flow runs the profile button refuses the tap and the menu bar is
				// hidden; the tutorial shows the welcome text only up to its first [BR].
				Assert.False(Play.Press(PlayerMenu.Instance, "m_profileButton"));
				Assert.False(((GameObject)Build.Get(PlayerMenu.Instance, "m_menuBar")).activeSelf);
				string welcome = Localizer.Instance.Convert("%FTF_BUYFREE%");
				Assert.Equal(welcome.Substring(0, welcome.IndexOf("[BR]")), Build.Get(Play.All<TutorialPopup>().Single(), "m_textString"));

				ShipyardUI yard = Play.BuyFighter(host);
				Assert.Equal(FlowState.Build1, flow.GetCurrentState());
				Assert.True(Play.Press(yard, "m_editButton"));
				Assert.True(HelpModuleDrag.Instance.IsPlaying());
				// Accepting the still empty ship keeps Build1 and shows the build helper's hint;
				// only the fully fitted ship moves on to Battle1.
				Assert.True(Play.Press(yard, "m_acceptButton"));
				Assert.NotEmpty(((Text)Build.Get(BuildHelper.Instance, "m_text")).text);
				Assert.Equal(FlowState.Build1, flow.GetCurrentState());
				Play.Place(yard.GetCurrentShip(), Play.FullFighter);
				Assert.True(Play.Press(yard, "m_acceptButton"));
				Assert.Equal(FlowState.Battle1, flow.GetCurrentState());

				// A scripted battle; the check runs once both ships exist and returns true so the
				// wait ends.
				Fight(host, false, () =>
				{
					// The battle screen is up but its forfeit button hid itself (hidden objects are not found).
					Assert.Equal(FlowState.Tech1, flow.GetCurrentState());
					Assert.NotEmpty(Play.All<HealthToggle>());
					Assert.Empty(Play.All<ForfeitButton>());
					return true;
				});
			}
			using (GameHost host = Play.Menu(dataPath: data))
			{
				FirstTimeFlow flow = FirstTimeFlow.Instance;
				// The second session resumes where the first stopped, at Tech1, from the saved
				// data.
				Assert.Equal(FlowState.Tech1, flow.GetCurrentState());
				Assert.False(Play.Press(PlayerMenu.Instance, "m_profileButton"));
				Pilot.Tap(host, "teachTreeButton");
				Pilot.Tap(host, Play.All<UI.TechTree.TechTreeButton>().First(b => b.module?.name == "Ballistic1x2").button);
				Pilot.Tap(host, Pilot.Popup<ModuleInfoPopup>().techYes);
				Assert.Equal(FlowState.Build3, flow.GetCurrentState());
				Pilot.Tap(host, "shipyardButton");
				Pilot.Tap(host, "editButton");
				HelpModuleDrag hand = HelpModuleDrag.Instance;
				Assert.True(((GameObject)Build.Get(hand, "m_gameObject")).activeSelf);
				// The hand is shown but not playing while the tap is asked for.
				Assert.False(hand.IsPlaying());
				ModuleButton gun = Play.All<ModuleButton>().Single(b => b.GetModulePrefab().name == "Ballistic1x2");
				// A hold is refused while the tap is asked for; a short tap shows the module's info.
				foreach (int frames in new[] { 30, 2 })
				{
					Input.SetMouseButton(0, true);
					gun.OnPointerDown(null);
					host.Step(frames);
					Assert.False(ModuleUIHandler.Instance.IsDraggingModule);
					Input.SetMouseButton(0, false);
					host.Step(2);
				}
				Assert.Equal(gun.GetModulePrefab(), Build.Get(Pilot.Popup<ModuleInfoPopup>(), "m_module"));
				// The tap ends the forced tap and hides the hand, after which the drag below is
				// accepted.
				Assert.False(flow.ForcedTap);
				Assert.False(((GameObject)Build.Get(hand, "m_gameObject")).activeSelf);
				Pilot.Answer<ModuleInfoPopup>(host, "Close");
				Hand.Drag(host, "Ballistic1x2", 0, 0);
				Pilot.Tap(host, "acceptButton");
				Assert.Equal(FlowState.Battle2, flow.GetCurrentState());
				Fight(host, false);
				Assert.Equal(FlowState.Buy2, flow.GetCurrentState());
				Pilot.ToSlot(host, 1);
				// Slot 1 is unlocked and a second fighter bought, moving to BuyOwn; fitting it in
				// full moves to EditOwn.
				Pilot.Tap(host, "unlockSlotButton", true);
				Pilot.Shop(host, "Fighter1");
				Pilot.Tap(host, "buyButton", true);
				Assert.Equal(FlowState.BuyOwn, flow.GetCurrentState());
				Pilot.Tap(host, "editButton");
				Play.Place(GameHost.Find<ShipyardUI>().GetCurrentShip(), Play.FullFighter);
				Pilot.Tap(host, "acceptButton");
				Assert.Equal(FlowState.EditOwn, flow.GetCurrentState());
				// The first ship fights on (the yard's shown slot outlives a session, as statics do).
				Pilot.ToSlot(host, 0);
				Fight(host, false, () => GameHost.Press(GameHost.Find<HealthToggle>()?.GetComponent<Button>()));
				Assert.Equal(FlowState.Mods0, flow.GetCurrentState());
				Fight(host, false);
				Assert.Equal(FlowState.Battle5, flow.GetCurrentState());
				// Marks the call log so only the last, real battle's calls are searched for
				// tutorial_finish.
				int mark = Plugins.CallLog.Lines.Count;
				Fight(host, true);
				Assert.Equal(FlowState.AllDone, flow.GetCurrentState());
				Assert.Contains("AppsFlyer.trackRichEvent(tutorial_finish", string.Join("\n", Play.Calls(mark)));
			}
			using (GameHost host = Play.Menu(dataPath: data))
			{
				// A finished flow stays AllDone in a new session, with no tutorial and the profile
				// open to taps.
				Assert.Equal(FlowState.AllDone, FirstTimeFlow.Instance.GetCurrentState());
				Assert.Empty(Play.All<TutorialPopup>());
				Assert.True(Play.Press(PlayerMenu.Instance, "m_profileButton"));
			}
		}

		// The yard's battle button to the battle's result (the scripted one, or the server's against a fetched enemy)
		// and back to the yard; during: a tap made in the battle.
		static void Fight(GameHost host, bool real, Func<bool> during = null)
		{
			// The handler is attached before the battle button is pressed so no reward of this
			// fight is missed, and detached after so later fights add nothing to this list.
			var rewards = new System.Collections.Generic.List<ServerManager.BattleRewardEvent>();
			Action<ServerManager.BattleRewardEvent> onReward = rewards.Add;
			EventManager.Attach(onReward);
			Play.Until(host, () => GameHost.Press("battleButton"));
			Play.Until(host, () => GameHost.Scene == "BattleScene");
			// With no during the wait is only for both ships; otherwise during is asked each frame
			// until it returns true.
			Play.Until(host, () => Play.All<Ship>().Count == 2 && (during == null || during()));
			Play.Battle(host, () => rewards.Count > 0);
			EventManager.Detach(onReward);
			BattleResultPopup popup = GameHost.Find<BattleResultPopup>();
			Assert.False(rewards[0].error);
			Assert.NotEqual(Localizer.Instance.Convert("Error"), ((Text)Build.Get(popup, "m_reasonText")).text);
			// A scripted battle pays 250 soft, a real one what the server's reward event says.
			Assert.Equal("+" + (real ? rewards[0].softGain : 250), ((Text)Build.Get(popup, "m_softGainText")).text);
			Play.Until(host, () => GameHost.Press("okButton"));
			// Back on the PlayerMenu with the yard found and its doors open, then 30 frames to
			// settle.
			Play.Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<ShipyardUI>() != null && UI.Doors.Instance.IsOpen());
			host.Step(30);
		}

		[Fact]
		public void Shop_lists_the_configured_bundles_and_an_unpaid_purchase_gets_no_thanks_nor_credit()
		{
			using (GameHost host = Play.Menu(done: true))
			{
				int hard = PlayerData.hardCurrency;
				int mark = Plugins.CallLog.Lines.Count;
				Assert.True(GameHost.Press("ShopButton"));
				host.Step(2);
				const string sku = "com.talrinix.game.free.spaceshipbattles.usd4";
				ShopButton bundle = Play.All<ShopButton>().Single(b => (string)Build.Get(b, "m_iap") == sku);
				Assert.Equal("3.99 USD", ((Text)Build.Get(bundle, "m_priceText")).text);
				Assert.Equal("100", ((Text)Build.Get(bundle, "m_hardText")).text);
				bundle.OnButton();
				host.Step(2);
				// The purchase goes out but comes back unpaid: no thanks popup, no credit, and the
				// loading popup is hidden again.
				Assert.Contains("Unibill.Purchase(" + sku + ", not paid)", Play.Calls(mark));
				Assert.Empty(Play.All<GenericPopup>());
				Assert.Equal(hard, PlayerData.hardCurrency);
				Assert.False(((Popup)Build.Get(PopupManager.Instance, "m_loadingPopup")).gameObject.activeSelf);
			}
		}

		[Fact]
		public void Social_leaderboard_lists_the_servers_named_players_best_first()
		{
			// The nameless player has the top rating but is left out; the rows hold the named
			// rival at 1500, then the new player Nova at 1000.
			var players = new { rival = new { id = "rival", nickname = "Rival", rating = 1500 }, nameless = new { id = "nameless", rating = 9000 } };
			using (GameHost host = Play.Menu("Nova", done: true, players: players))
			{
				Assert.True(Play.Press(PlayerMenu.Instance, "m_socialButton"));
				var rows = (RectTransform)Build.Get(Play.All<Leaderboard>().Single(), "m_rowsContainer");
				Play.Until(host, () => rows.Cast<Transform>().Count() == 2);
				string Row(int i, string text) => rows.Cast<Transform>().ElementAt(i).FindChild(text).GetComponent<Text>().text;
				Assert.Equal(new[] { "Rival", "1500", "Nova", "1000" }, new[] { Row(0, "Name"), Row(0, "Rating"), Row(1, "Name"), Row(1, "Rating") });
			}
		}
	}
}

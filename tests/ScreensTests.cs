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

namespace TestsB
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
				Assert.False(Play.Press(PlayerMenu.Instance, "m_profileButton"));
				Assert.False(((GameObject)Build.Get(PlayerMenu.Instance, "m_menuBar")).activeSelf);
				string welcome = Localizer.Instance.Convert("%FTF_BUYFREE%");
				Assert.Equal(welcome.Substring(0, welcome.IndexOf("[BR]")), Build.Get(Play.All<TutorialPopup>().Single(), "m_textString"));

				ShipyardUI yard = Play.BuyFighter(host);
				Assert.Equal(FlowState.Build1, flow.GetCurrentState());
				Assert.True(Play.Press(yard, "m_editButton"));
				Assert.True(Play.Press(yard, "m_acceptButton"));
				Assert.NotEmpty(((Text)Build.Get(BuildHelper.Instance, "m_text")).text);
				Assert.Equal(FlowState.Build1, flow.GetCurrentState());
				Play.Place(yard.GetCurrentShip(), Play.FullFighter);
				Assert.True(Play.Press(yard, "m_acceptButton"));
				Assert.Equal(FlowState.Battle1, flow.GetCurrentState());

				Play.Until(host, () => Play.Press(yard, "m_battleButton"));
				Play.Until(host, () => flow.GetCurrentState() == FlowState.Tech1);
				Assert.Equal("BattleScene", GameHost.Scene);
				// The battle screen is up but its forfeit button hid itself (hidden objects are not found).
				Assert.NotEmpty(Play.All<HealthToggle>());
				Assert.Empty(Play.All<ForfeitButton>());
			}
			using (GameHost host = Play.Menu(dataPath: data))
			{
				FirstTimeFlow flow = FirstTimeFlow.Instance;
				Assert.Equal(FlowState.Tech1, flow.GetCurrentState());
				Assert.True(Play.Press(PlayerMenu.Instance, "m_teachTreeButton"));
				Assert.False(Play.Press(PlayerMenu.Instance, "m_profileButton"));
				int mark = Plugins.CallLog.Lines.Count;
				for (int steps = 0; flow.GetCurrentState() != FlowState.AllDone; steps++)
				{
					FirstTimeFlow.FlowData step = flow.data;
					(step.OnTechUnlock ?? step.OnShipBought ?? step.OnShipBuilt ?? step.OnBattleStart ?? flow.TryExitHGTutorial)();
					Assert.True(steps < 10);
				}
				Assert.Contains("AppsFlyer.trackRichEvent(tutorial_finish", string.Join("\n", Play.Calls(mark)));
			}
			using (GameHost host = Play.Menu(dataPath: data))
			{
				Assert.Equal(FlowState.AllDone, FirstTimeFlow.Instance.GetCurrentState());
				Assert.Empty(Play.All<TutorialPopup>());
				Assert.True(Play.Press(PlayerMenu.Instance, "m_profileButton"));
			}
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
				Assert.Contains("Unibill.Purchase(" + sku + ", not paid)", Play.Calls(mark));
				Assert.Empty(Play.All<GenericPopup>());
				Assert.Equal(hard, PlayerData.hardCurrency);
				Assert.False(((Popup)Build.Get(PopupManager.Instance, "m_loadingPopup")).gameObject.activeSelf);
			}
		}

		[Fact]
		public void Social_leaderboard_lists_the_servers_named_players_best_first()
		{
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

using System;
using System.Linq;
using Host;
using ShipBuilding.Modules;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace TestsB
{
public class ScratchB
{
	readonly ITestOutputHelper m_out;
	public ScratchB(ITestOutputHelper o) { m_out = o; }

	[Fact]
	public void Explore()
	{
		using (GameHost host = Play.Menu())
		{
			var flow = FirstTimeFlow.Instance;
			m_out.WriteLine("state " + flow.GetCurrentState() + " buttons " + string.Join(",", Play.All<Button>().Select(b => b.name + (b.interactable ? "+" : "-") + (b.gameObject.activeInHierarchy ? "" : "(h)"))) + " scene " + GameHost.Scene);
			ShipyardUI yard = GameHost.Find<ShipyardUI>();
			m_out.WriteLine("ships " + yard.GetShip(0) + " slots " + Shipyard.Instance.slotsOpen + " soft " + PlayerData.softCurrency);
			yard.SellShip();
			host.Step(5);
			var cats = Play.All<ShipCategory>().Where(c => c.gameObject.activeInHierarchy).ToList();
			m_out.WriteLine("cats " + string.Join(",", cats.Select(c => c.name + ":" + ((System.Collections.Generic.List<Data.Blueprint>)Build.Get(c, "m_list"))[0].name)));
			cats.First(c => ((System.Collections.Generic.List<Data.Blueprint>)Build.Get(c, "m_list"))[0].name == "Fighter1").OnClick();
			host.Step(60);
			m_out.WriteLine("cur " + yard.GetCurrentShip()?.blueprintId + " t=" + Time.time);
			yard.BuyShip();
			bool ok = host.RunUntil(() => flow.GetCurrentState() != FirstTimeFlow.FlowState.BuyFree, 20);
			m_out.WriteLine("bought " + ok + " " + flow.GetCurrentState() + " soft " + PlayerData.softCurrency);
			host.Step(60);
			m_out.WriteLine("cur " + yard.GetCurrentShip()?.blueprintId + " slot0 " + yard.GetShip(0)?.blueprintId + " scene " + GameHost.Scene);
			yard.EditShip();
			host.Step(5);
			Ship ship = yard.GetCurrentShip();
			foreach (string m in new[] { "Ballistic1x1@0,0", "Ballistic1x1@2,0", "Armor1x1@0,1", "Reactor1x1@1,1", "Armor1x1@2,1", "Armor1x1@0,2", "Engine1x1@1,2", "Armor1x1@2,2" })
			{
				string[] p = m.Split('@', ',');
				Module module = UnityEngine.Object.Instantiate(Data.ModuleDatabase.Instance.GetModulePrefab(p[0]));
				module.SetKey(p[0]);
				m_out.WriteLine(m + " " + ship.CanPlace(int.Parse(p[1]), int.Parse(p[2]), 1, 1, module));
				ship.PlaceModule(int.Parse(p[1]), int.Parse(p[2]), module, true);
			}
			m_out.WriteLine("faults " + string.Join(",", ship.GetBattleFaults()));
			yard.AcceptModificationButton();
			ok = host.RunUntil(() => flow.GetCurrentState() != FirstTimeFlow.FlowState.Build1, 20);
			host.Step(30);
			m_out.WriteLine("built " + ok + " " + flow.GetCurrentState() + " battle btn " + ((Button)Build.Get(yard, "m_battleButton")).interactable);
			yard.BattleShip();
			ok = host.RunUntil(() => GameHost.Scene == "BattleScene", 30);
			m_out.WriteLine("battle " + ok + " forfeit " + GameHost.Find<ForfeitButton>() + " " + Play.All<ForfeitButton>().Count + " " + flow.GetCurrentState());
			for (int i = 0; i < 10; i++) { m_out.WriteLine("t=" + Time.time + " ships " + Play.All<Ship>().Count + " enemy " + (Build.Get(BattleManager.Instance, "m_enemyData") != null) + " doors open " + Build.Get(UI.Doors.Instance, "m_isOpen") + " closing " + Build.Get(UI.Doors.Instance, "m_isClosing") + " scene " + GameHost.Scene); host.Step(15); }
			ok = host.RunUntil(() => flow.GetCurrentState() != FirstTimeFlow.FlowState.Battle1, 30);
			m_out.WriteLine("started " + ok + " " + flow.GetCurrentState() + " t=" + Time.time + " forfeit active " + Play.All<ForfeitButton>().Select(f => f.gameObject.activeSelf).FirstOrDefault());
			ok = host.RunUntil(() => GameHost.Scene == "PlayerMenu", 200);
			m_out.WriteLine("back " + ok + " t=" + Time.time + " soft " + PlayerData.softCurrency + " xp " + PlayerData.playerExperience);
		}
	}
}
}

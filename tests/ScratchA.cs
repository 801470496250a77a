using System;
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using TestsB;

namespace TestsA
{
public class ScratchA
{
	readonly ITestOutputHelper m_out;
	public ScratchA(ITestOutputHelper o) { m_out = o; }

	[Fact]
	public void ExploreA()
	{
		string dir = Directory.CreateTempSubdirectory("ta-").FullName;
		string ship = "{\"blueprint\":\"Fighter1\",\"modules\":[]}";
		var player = new JObject { ["id"] = "tester", ["nickname"] = "Ace", ["softCurrency"] = 1000, ["hardCurrency"] = 30, ["rating"] = 1000,
			["techUnlocks"] = new JArray("Ballistic1x1", "Armor1x1", "Reactor1x1", "Engine1x1"),
			["slots"] = new JArray(new JObject { ["blueprint"] = "Fighter1", ["main"] = ship, ["support"] = "", ["durability"] = 6 }) };
		File.WriteAllText(Path.Combine(dir, "ServerState.json"), new JObject { ["tester"] = player }.ToString());
		var t0 = DateTime.Now;
		using (GameHost host = Play.Boot(dir, new { PlayerId = "tester", FirstTimeFlowState = "AllDone" }))
		{
			Play.Until(host, () => GameHost.Press("GuestButton"));
			Play.Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<ShipyardUI>() != null);
			host.Step(30);
			m_out.WriteLine("t=" + Time.time + " real " + (DateTime.Now - t0));
			ShipyardUI yard = GameHost.Find<ShipyardUI>();
			m_out.WriteLine("ship0 " + yard.GetShip(0)?.blueprintId + " soft " + PlayerData.softCurrency + " nick " + PlayerData.nickname);
			m_out.WriteLine("edit " + GameHost.Press("editButton"));
			host.Step(5);
			var buttons = Play.All<ModuleButton>();
			m_out.WriteLine("buttons " + string.Join(",", buttons.Select(b => b.GetModulePrefab()?.name + ":" + b.gameObject.activeInHierarchy)));
			m_out.WriteLine("handler ship " + ModuleUIHandler.Instance.ship?.blueprintId + " grid " + yard.GetShip(0).isGridVisible);
			m_out.WriteLine("cam " + Camera.main.name + " " + Camera.main.transform.position + " size " + Camera.main.orthographicSize + " screen " + Screen.width + "x" + Screen.height);
			m_out.WriteLine("cells " + string.Join(" ", yard.GetShip(0).GetComponentsInChildren<ShipCell>().Select(c => c.GridPosition.x + "," + c.GridPosition.y + "@" + c.transform.position)));
			Ship s = yard.GetShip(0);
			Drag(host, "Ballistic1x1", s, 0, 0);
			m_out.WriteLine("after drag " + s.GetShipSaveData() + " undo " + s.HasUndos());
			Hold(host, s, 0, 0, 8, 8);
			m_out.WriteLine("after remove " + s.GetShipSaveData());
			GameHost.Press("acceptButton");
			host.Step(2);
			m_out.WriteLine("helper " + ((Text)Build.Get(BuildHelper.Instance, "m_text")).text);
		}
	}

	static Vector3 At(Ship ship, int x, int y)
	{
		ShipCell cell = ship.GetComponentsInChildren<ShipCell>().First(c => c.GridPosition.x == x && c.GridPosition.y == y);
		return Camera.main.WorldToScreenPoint(cell.transform.position);
	}

	static void Drag(GameHost host, string module, Ship ship, int x, int y)
	{
		ModuleButton button = Play.All<ModuleButton>().First(b => b.GetModulePrefab().name == module);
		Input.SetMousePosition(At(ship, x, y));
		Input.SetMouseButton(0, true);
		button.OnPointerDown(null);
		host.Step();
		Input.SetMouseButton(0, false);
		host.Step();
	}

	static void Hold(GameHost host, Ship ship, int x, int y, int toX, int toY)
	{
		Input.SetMousePosition(At(ship, x, y));
		Input.SetMouseButton(0, true);
		host.Step(30);
		Input.SetMousePosition(At(ship, 1, 1) + new Vector3(500, 500, 0));
		host.Step();
		Input.SetMouseButton(0, false);
		host.Step();
	}
}
}

/*
 * Collects battle statistics into a RecordData for the server. The constructor stores both ships'
 * JSON and starts listening for module destruction, and SetStartValues fills in the opening
 * totals. GameEnd then sets the result and ratio, and GetReplay serializes everything.
 * DetachEventListeners stops the counting.
 */
using UI;
using Newtonsoft.Json;
using UnityEngine;

public class BattleRecorder
{
	private RecordData m_data = new RecordData();

	public BattleRecorder(string playerShip, string enemyShip)
	{
		EventManager.Attach<ModuleDestroyedEvent>(OnModuleDestroyed);
		m_data.playerShip = playerShip;
		m_data.enemyShip = enemyShip;
	}

	public void DetachEventListeners()
	{
		EventManager.Detach<ModuleDestroyedEvent>(OnModuleDestroyed);
	}

	/// <summary>
	/// Player-side losses only count modules. Other losses count modules and cell area: a 2x3
	/// module adds 6.
	/// </summary>
	private void OnModuleDestroyed(ModuleDestroyedEvent e)
	{
		if (e.module.ship.side == BattleManager.FRIEND_SIDE)
		{
			m_data.modulesLost++;
		}
		else
		{
			m_data.slotsDestroyed += e.module.GetSize().x * e.module.GetSize().y;
			m_data.modulesKilled++;
		}
	}

	public void GameEnd(bool result)
	{
		m_data.result = result;
		m_data.dr = m_data.slotsDestroyed / m_data.tp;
	}

	public string GetReplay()
	{
		return JsonConvert.SerializeObject(m_data);
	}

	public void SetStartValues(float pDPS, float eDPS, float pSpeed, float eSpeed, long pMass, long eMass, long pHp, long eHp, int tp)
	{
		m_data.playerDPS = pDPS;
		m_data.enemyDPS = eDPS;
		m_data.enemySpeed = eSpeed;
		m_data.playerSpeed = pSpeed;
		m_data.playerMass = pMass;
		m_data.enemyMass = eMass;
		m_data.playerHP = pHp;
		m_data.enemyHP = eHp;
		m_data.tp = tp;
	}
}

/*
 * A ship part that holds its build stats and its battle state. Update runs ModuleUpdate only while
 * the ship is in a live battle. ModuleUpdate counts down a temporary offline timer and recomputes
 * m_isEnabled from power and that timer, so subclasses read m_isEnabled each tick. StartBattle
 * must run before combat: it stores the enemy list and refills health. TakeDamage applies armor
 * and the optional reflect share, and the ship reads health to decide when the module is
 * destroyed. Most other members are plain accessors over the serialized stats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
	/// <summary>
	/// A part placed on a ship's grid. Its stats come from the prefab and the server config; in battle it ticks
	/// (ModuleUpdate) every frame while its ship fights, and works (m_isEnabled) while powered and not EMP'd.
	/// </summary>
	public class Module : MonoBehaviour
	{
		[SerializeField] string m_moduleName;
		[SerializeField] string m_description;
		[SerializeField] ModuleCategories m_category;
		[SerializeField] ModuleTypes m_type;
		[SerializeField] Sprite m_icon;
		[SerializeField] SpriteRenderer m_renderer;
		[SerializeField] int m_techTreeIndex;
		[SerializeField] int m_requiredPlayerLevel;
		[SerializeField] IntVector2 m_size = new IntVector2(1, 1);
		[SerializeField] int m_armor;
		[SerializeField] float m_reflect = 1f;
		[SerializeField] float m_powerUsage;
		[SerializeField] float m_powerGeneration;
		[SerializeField] float m_mass;
		[SerializeField] float m_maxHealth;
		[SerializeField] float m_explosionDamage;
		[SerializeField] float m_explosionRadius;
		[SerializeField] int m_cost;
		[SerializeField] int m_hardCost;
		[SerializeField] ModuleGeneralStats m_durabilityStat;
		[SerializeField] ModuleGeneralStats m_damageStat;
		[SerializeField] ModuleGeneralStats m_powerUseStat;
		[SerializeField] ModuleGeneralStats m_powerGenStat;
		[SerializeField] ModuleStats m_weaponArmorStat;
		[SerializeField] ModuleStats m_weaponShieldStat;
		[SerializeField] ModuleStats m_defenseBallisticStat;
		[SerializeField] ModuleStats m_defenseMissileStat;
		[SerializeField] ModuleStats m_defenseEnergyStat;

		/// <summary>
		/// While this is null, Update never ticks the module.
		/// </summary>
		protected Ship m_ship;
		protected int m_side;
		/// <summary>
		/// Holds the list reference passed to StartBattle, not a copy, so later changes to that
		/// list show here.
		/// </summary>
		protected List<Ship> m_enemies;
		protected bool m_isEnabled;
		/// <summary>
		/// Starts true, so a module counts as powered until something sets powered to false.
		/// </summary>
		bool m_powered = true;
		/// <summary>
		/// A positive value keeps the module disabled; it falls by the frame time on each tick.
		/// </summary>
		float m_offlineTime;
		float m_health;
		string m_key;

		void Update()
		{
			if (m_ship != null && m_ship.isInBattle && !m_ship.isGameOver && m_ship.enabled)
			{
				ModuleUpdate();
			}
		}

		protected virtual void ModuleUpdate()
		{
			m_offlineTime -= Time.deltaTime;
			// For example, temporaryOfflineTime = 2 leaves a powered module disabled for about two
			// seconds of battle ticks.
			m_isEnabled = m_powered && m_offlineTime <= 0;
		}

		public virtual void StartBattle(List<Ship> enemies)
		{
			m_enemies = enemies;
			m_health = m_maxHealth;
			// m_offlineTime is not reset here, so a leftover positive value disables the module
			// again on the first tick.
			m_isEnabled = m_powered;
		}

		public virtual void SetSide(int side)
		{
			m_side = side;
		}

		public virtual void OnModulePlaced()
		{
		}

		public void OnModuleDragged()
		{
		}

		/// <summary>
		/// Armor is taken off each hit; with reflect, only the reflect share of the rest gets through (1 = all).
		/// The ship destroys the module once health is 0 or less.
		/// </summary>
		public void TakeDamage(float damage, bool reflect)
		{
			// Armor is subtracted first and the result floored at zero. For example, damage 10,
			// armor 4 and reflect 0.5 with the reflect flag set give (10 - 4) * 0.5 = 3.
			damage = Mathf.Max(0, damage - m_armor);
			if (reflect)
			{
				damage *= m_reflect;
			}
			// Health is not clamped and can go below zero.
			m_health -= damage;
		}

		public void SetColor(Color color)
		{
			m_renderer.color = color;
		}

		public void SetKey(string key)
		{
			m_key = key;
		}

		public string GetKey()
		{
			return m_key;
		}

		public IntVector2 GetSize()
		{
			return m_size;
		}

		public Vector2 GetSizeVector()
		{
			return m_size.ToVector2();
		}

		/// <summary>
		/// The hard currency that covers the soft currency missing to the price.
		/// </summary>
		public int GetHardCost(int softAmount)
		{
			// For example, hardCost 10, cost 100 and softAmount 40 give ceil(10 * 0.6) = 6. A
			// softAmount equal to cost gives 0, and a larger one gives a negative result.
			return Mathf.CeilToInt(m_hardCost * (1f - (float)softAmount / m_cost));
		}

		public Ship ship
		{
			get { return m_ship; }
			set { m_ship = value; }
		}
		/// <summary>
		/// powered and temporaryOfflineTime are write-only; their effect shows up in m_isEnabled on
		/// the next ModuleUpdate.
		/// </summary>
		public bool powered
		{
			set { m_powered = value; }
		}
		public float temporaryOfflineTime
		{
			set { m_offlineTime = value; }
		}
		public float health
		{
			get { return m_health; }
			set { m_health = value; }
		}
		public string moduleName
		{
			get { return m_moduleName; }
			set { m_moduleName = value; }
		}
		public string description
		{
			get { return m_description; }
		}
		public ModuleCategories category
		{
			get { return m_category; }
		}
		public ModuleTypes type
		{
			get { return m_type; }
		}
		public Sprite icon
		{
			get { return m_icon; }
		}
		public int techTreeIndex
		{
			set { m_techTreeIndex = value; }
		}
		public int requiredPlayerLevel
		{
			get { return m_requiredPlayerLevel; }
			set { m_requiredPlayerLevel = value; }
		}
		public IntVector2 size
		{
			set { m_size = value; }
		}
		public int armor
		{
			get { return m_armor; }
			set { m_armor = value; }
		}
		public float reflect
		{
			get { return m_reflect; }
			set { m_reflect = value; }
		}
		public float powerUsage
		{
			get { return m_powerUsage; }
			set { m_powerUsage = value; }
		}
		public float powerGeneration
		{
			get { return m_powerGeneration; }
			set { m_powerGeneration = value; }
		}
		public float mass
		{
			get { return m_mass; }
			set { m_mass = value; }
		}
		public float maxHealth
		{
			get { return m_maxHealth; }
			set { m_maxHealth = value; }
		}
		public float explosionDamage
		{
			get { return m_explosionDamage; }
			set { m_explosionDamage = value; }
		}
		public float explosionRadius
		{
			get { return m_explosionRadius; }
			set { m_explosionRadius = value; }
		}
		public int cost
		{
			get { return m_cost; }
			set { m_cost = value; }
		}
		public int hardCost
		{
			set { m_hardCost = value; }
		}
		public ModuleGeneralStats durabilityStat
		{
			get { return m_durabilityStat; }
		}
		public ModuleGeneralStats damageStat
		{
			get { return m_damageStat; }
		}
		public ModuleGeneralStats powerUseStat
		{
			get { return m_powerUseStat; }
		}
		public ModuleGeneralStats powerGenStat
		{
			get { return m_powerGenStat; }
		}
		public ModuleStats weaponArmorStat
		{
			get { return m_weaponArmorStat; }
		}
		public ModuleStats weaponShieldStat
		{
			get { return m_weaponShieldStat; }
		}
		public ModuleStats defenseBallisticStat
		{
			get { return m_defenseBallisticStat; }
		}
		public ModuleStats defenseMissileStat
		{
			get { return m_defenseMissileStat; }
		}
		public ModuleStats defenseEnergyStat
		{
			get { return m_defenseEnergyStat; }
		}
	}
}

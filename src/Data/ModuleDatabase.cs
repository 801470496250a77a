/*
 * Scene singleton that indexes Module prefabs by asset name when it wakes and answers queries over
 * them. It covers lookup by id, whether any level-eligible module is missing from the player's
 * tech unlocks, filtering by category flags, and category icons and localization keys.
 * ConfigLoader writes config values into the prefabs returned by GetModulePrefab, so every list
 * and lookup here sees the same updated objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils.Localization;
using ShipBuilding.Modules;


namespace Data
{
    public class ModuleDatabase : BehaviourSingleton<ModuleDatabase>
    {

	   	[SerializeField]
		private Sprite m_iconWeapons;
		[SerializeField]
		private Sprite m_iconDefense;
		[SerializeField]
		private Sprite m_iconSystem;
		[SerializeField]
		private Sprite m_iconBallistic;
		[SerializeField]
		private Sprite m_iconEnergy;
		[SerializeField]
		private Sprite m_iconMissile;
		[SerializeField]
		private Sprite m_iconArmor;
		[SerializeField]
		private Sprite m_iconShield;
		[SerializeField]
		private Sprite m_iconDefenseSystem;
		[SerializeField]
		private Sprite m_iconEngine;
		[SerializeField]
		private Sprite m_iconPower;
		[SerializeField]
		private Sprite m_iconUtility;
		[SerializeField]
		private Sprite m_iconSupport;

		[SerializeField]
		private List<Module> m_values = new List<Module>();
		
		private readonly Dictionary<string, Module> m_modulePrefabs = new Dictionary<string, Module>();
		
		protected override void Awake()
		{
			base.Awake();

			for (int i = 0; i < m_values.Count; i++)
			{
				// Dictionary.Add throws on a duplicate prefab name, so names in m_values must be
				// unique.
				m_modulePrefabs.Add(m_values[i].name, m_values[i]);
			}
		}

		/// <summary>
		/// An unknown id logs a warning and returns null rather than throwing, unlike
		/// BlueprintDatabase.GetBlueprint.
		/// </summary>
		public Module GetModulePrefab(string id)
		{
			if(m_modulePrefabs.ContainsKey(id))
				return m_modulePrefabs[id];
			else
				DebugWrapper.LogWarning("No such module in database! ID: "+ id);
			return null;
		}

		public List<Module> values
		{
			get { return m_values; }
		}

		/// <summary>
		/// Returns true at the first module whose required level is at or below
		/// PlayerData.playerLevel and whose name is missing from PlayerData.techUnlocks. Returns
		/// false when no module qualifies or the list is empty.
		/// </summary>
		public bool HasNewTechAvailable()
		{
			List<string> techIDs = PlayerData.techUnlocks;
			foreach(var module in m_values){
				if(module.requiredPlayerLevel <= PlayerData.playerLevel && !techIDs.Contains(module.name))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Uses a bitwise test, so a module is included when its category shares any flag with the
		/// argument. Passing several combined flags returns the union of those categories.
		/// </summary>
		public List<Module> GetModulesOfCategory(ModuleCategories category)
		{
			var list = new List<Module>();
			foreach(var mod in m_values){
				if((mod.category & category)>0)
					list.Add(mod);
			}
			return list;
		}

		/// <summary>
		/// Counts dictionary entries, which equals m_values.Count once Awake has run.
		/// </summary>
		public int moduleCount
		{
			get {
				return m_modulePrefabs.Count;
			}
		}

		/// <summary>
		/// Only the listed single values have their own icon; any other value, such as combined
		/// flags, falls back to the armor icon.
		/// </summary>
		internal Sprite GetCategorySprite(ModuleCategories category)
		{
				switch(category)
				{
				case ModuleCategories.Armor:
						return m_iconArmor;
				case ModuleCategories.Ballistic:
						return m_iconBallistic;
				case ModuleCategories.Defense:
						return m_iconDefense;
				case ModuleCategories.Energy:
						return m_iconEnergy;
				case ModuleCategories.Engine:
						return m_iconEngine;
				case ModuleCategories.Missile:
						return m_iconMissile;
				case ModuleCategories.Power:
						return m_iconPower;
				case ModuleCategories.Shield:
						return m_iconShield;
				case ModuleCategories.Support:
						return m_iconSupport;
				case ModuleCategories.System:
						return m_iconSystem;
				case ModuleCategories.Utility:
						return m_iconUtility;
				case ModuleCategories.Weapons:
						return m_iconWeapons;
				default:
						return m_iconArmor;
				}
		}

		/// <summary>
		/// Returns localization keys, not display text. Unlisted values fall back to the armor key,
		/// as GetCategorySprite does.
		/// </summary>
		internal string GetCategoryName(ModuleCategories category)
		{
				switch(category)
				{
				case ModuleCategories.Armor:
						return "%CATEGORY_ARMOR%";
				case ModuleCategories.Ballistic:
						return "%CATEGORY_BALLISTIC%";
				case ModuleCategories.Defense:
						return "%CATEGORY_DEFENSE%";
				case ModuleCategories.Energy:
						return "%CATEGORY_ENERGY%";
				case ModuleCategories.Engine:
						return "%CATEGORY_ENGINE%";
				case ModuleCategories.Missile:
						return "%CATEGORY_MISSILE%";
				case ModuleCategories.Power:
						return "%CATEGORY_POWER%";
				case ModuleCategories.Shield:
						return "%CATEGORY_SHIELD%";
				case ModuleCategories.Support:
						return "%CATEGORY_SUPPORT%";
				case ModuleCategories.System:
						return "%CATEGORY_SYSTEM%";
				case ModuleCategories.Utility:
						return "%CATEGORY_UTILITY%";
				case ModuleCategories.Weapons:
						return "%CATEGORY_WEAPONS%";
				default:
						return "%CATEGORY_ARMOR%";
				}
		}

		internal string GetLocalizedCategoryName(ModuleCategories category)
		{
			// The key from GetCategoryName is converted to display text by the Localizer.
			return Localizer.Instance.Convert(GetCategoryName(category));
		}
    }
}

/*
 * Scene singleton that indexes the Blueprint assets assigned in the inspector by asset name when
 * it wakes. It serves them by name or as a list, along with a localized category label and a
 * category icon. ConfigLoader finds blueprints through values, so changes it makes to those
 * objects also show through GetBlueprint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils.Localization;

namespace Data
{
    public class BlueprintDatabase : BehaviourSingleton<BlueprintDatabase>
	{
		[SerializeField]
		private Sprite m_categorySpriteFighter;
		[SerializeField]
		private Sprite m_categorySpriteCorvette;
		[SerializeField]
		private Sprite m_categorySpriteFrigate;
		[SerializeField]
		private Sprite m_categorySpriteCruiser;
		[SerializeField]
		private Sprite m_categorySpriteBattleship;
		[SerializeField]
		private Sprite m_categorySpriteCarrier;
		[SerializeField]
		private Sprite m_categorySpriteSupercarrier;

		[SerializeField]
		private List<Blueprint> m_values = new List<Blueprint>();

		[SerializeField]
		private string categoryIdFormat = "%CLASS_{0}%";
		
		private readonly Dictionary<string, Blueprint> m_blueprintPrefabs = new Dictionary<string, Blueprint>();

		protected override void Awake()
		{
			base.Awake();

			for (int i = 0; i < m_values.Count; i++)
			{
				// Dictionary.Add throws on a duplicate asset name, so every name in m_values must
				// be unique.
				m_blueprintPrefabs.Add(m_values[i].name, m_values[i]);
			}
		}

		/// <summary>
		/// Unlike ModuleDatabase.GetModulePrefab, an unknown id throws instead of returning null.
		/// </summary>
		public Blueprint GetBlueprint(string id)
		{
			if(m_blueprintPrefabs.ContainsKey(id))
				return m_blueprintPrefabs[id];
			else
				throw new Exception("No such blueprint in database! "+id);
		}

		public List<Blueprint> values
		{
			get { return m_values; }
		}

		public List<Blueprint> GetAllBlueprints()
		{
			return m_values;
		}

		/// <summary>
		/// Fills categoryIdFormat with the upper-case enum name before localizing. Example: Frigate
		/// becomes %CLASS_FRIGATE%.
		/// </summary>
		internal string LocalizedCategoryName(Blueprint.ShipCategory shipCategory) 
		{
			return Localizer.Instance.Convert(string.Format(categoryIdFormat,
				Enum.GetName(typeof(Blueprint.ShipCategory),shipCategory).ToUpper()));
		}

		internal Sprite CategoryIcon(Blueprint.ShipCategory category)
		{
			switch (category)
			{
				case Blueprint.ShipCategory.Fighter:
					return m_categorySpriteFighter;
				case Blueprint.ShipCategory.Corvette:
					return m_categorySpriteCorvette;
				case Blueprint.ShipCategory.Cruiser:
					return m_categorySpriteCruiser;
				case Blueprint.ShipCategory.Frigate:
					return m_categorySpriteFrigate;
				case Blueprint.ShipCategory.Battleship:
					return m_categorySpriteBattleship;
				case Blueprint.ShipCategory.Carrier:
					return m_categorySpriteCarrier;
				case Blueprint.ShipCategory.Supercarrier:
					return m_categorySpriteSupercarrier;
				// Hidden, and any value outside the enum, has no sprite and returns null.
				default:
					return null;
			}
		}
	}
}

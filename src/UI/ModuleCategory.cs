/*
 * Builds the shipyard's two-level module picker. The root panel creates one child panel and one
 * category button for each group in GROUPS, then shows the first child. Each child, in its own
 * Start, adds a ModuleButton for every module of its category mask whose name is on the unlock
 * list. The first-time flow substitutes its fake list for that unlock list. Show switches which
 * sibling panel is active.
 */
using System.Collections.Generic;
using Data;
using ShipBuilding.Modules;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// A panel of the shipyard's module picker. The root panel holds a button per module group, each showing that
	/// group's child panel; a child panel holds a button per unlocked module of its group.
	/// </summary>
	public class ModuleCategory : MonoBehaviour
	{
		static readonly ModuleCategories[] GROUPS = { ModuleCategories.Weapons, ModuleCategories.Defense, ModuleCategories.Utility };

		[SerializeField]
		private Transform m_content;
		[SerializeField]
		private ModuleCategoryButton m_categoryButtonPrefab;
		[SerializeField]
		private ModuleButton m_moduleButtonPrefab;

		private ModuleCategories m_moduleMask;
		private bool m_isRoot;
		private ModuleCategory m_parent;
		private readonly List<ModuleCategory> m_children = new List<ModuleCategory>();

		public ModuleCategories moduleMask
		{
			get { return m_moduleMask; }
			set { m_moduleMask = value; }
		}

		public bool isRoot
		{
			set { m_isRoot = value; }
		}

		private void Start()
		{
			if (m_isRoot)
			{
				foreach (ModuleCategories group in GROUPS)
				{
					AddChild(group);
				}
				// Weapons, the first entry of GROUPS, is the panel shown when the picker opens.
				m_children[0].Show();
				return;
			}
			List<string> unlocks = PlayerData.techUnlocks;
			if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
			{
				unlocks = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs;
			}
			foreach (Module module in ModuleDatabase.Instance.GetModulesOfCategory(m_moduleMask))
			{
				// Modules are matched to the unlock list by their object name.
				if (unlocks.Contains(module.name))
				{
					ModuleButton button = Instantiate(m_moduleButtonPrefab);
					button.transform.SetParent(m_content);
					button.module = module;
				}
			}
		}

		private void AddChild(ModuleCategories group)
		{
			ModuleCategory child = Instantiate(NonPersistentSingleton<ModulePicker>.Instance.moduleCategoryPrefab);
			child.transform.SetParent(transform);
			// These fields are set right after Instantiate, before the child's Start runs on a
			// later frame, so the child builds its buttons for this group.
			child.m_moduleMask = group;
			child.m_parent = this;
			m_children.Add(child);

			ModuleCategoryButton button = Instantiate(m_categoryButtonPrefab);
			button.transform.SetParent(m_content);
			button.title = ModuleDatabase.Instance.GetLocalizedCategoryName(group);
			button.category = child;
		}

		public void Show()
		{
			// Show must be called on a child panel; the root has no parent. It deactivates every
			// sibling except this one.
			foreach (ModuleCategory category in m_parent.m_children)
			{
				category.gameObject.SetActive(category == this);
			}
		}
	}
}

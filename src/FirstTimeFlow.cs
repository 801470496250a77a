using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UI;
using UI.Popup;
using UnityEngine;
using Utils.Localization;

// The tutorial that leads a new player, one step per state. A step's switches and hooks are in its FlowData; its
// dialog (%FTF_<STATE>%) shows the first time the shipyard is seen in it. The state is kept in PlayerPrefs.
public class FirstTimeFlow : BehaviourSingleton<FirstTimeFlow>
{
	// Ordered, callers compare states. Up to Mods0 battles and techs are faked locally; from Battle5 on
	// the server counts them again, so PlayerMenu may log in anew on resume.
	public enum FlowState
	{
		BuyFree,
		Build1,
		Battle1,
		Tech1,
		Build3,
		Battle2,
		Buy2,
		BuyOwn,
		EditOwn,
		Mods0,
		Battle5,
		AllDone
	}

	// Defaults: everything open.
	public class FlowData
	{
		public Action OnBattleStart;
		public Action OnSlotPurchase;
		public Action OnShipBought;
		public Action OnEnterBuild;
		public Action OnEnterBuy;
		public Action OnEnterYard;
		public Action OnShipBuilt;
		public Action OnEnterTechTree;
		public Action OnTechUnlock;
		public Action<int> OnChangeSlot;
		public bool fakeBattleResults;
		public long battleExpGain;
		public int battleSoftGain;
		public int battleHardGain;
		public bool canDragModulesOut = true;
		public bool isModuleCategoryForced;
		public List<string> canUseModules;
		public bool forceModuleInfoTap;
		public string highlight;
		public bool isMainMenuInteractable = true;
		public bool isTechTreeButtonInteractable = true;
		public bool isMainMenuVisible = true;
		public bool highlightSlotPurchase;
		public bool isBuyButtonInteractable = true;
		public bool isBuildButtonInteractable = true;
		public bool hideBuildAccept;
		public bool isPracticeButtonVisible = true;
		public bool isBuySlotButtonsActive = true;
		public bool isYardSlotButtonsActive = true;
		public bool isBattleButtonInteractable = true;
		public List<int> canBuySlots;
	}

	private const string STATE_KEY = "FirstTimeFlowState";
	private const string TUTORIAL_TECH = "Ballistic1x2";

	[SerializeField]
	private TutorialPopup m_dialogPrefab;
	[SerializeField]
	private List<string> m_starterModules = new List<string> { "Ballistic1x1", "Reactor1x1", "Engine1x1", "Armor1x1" };
	[SerializeField]
	private string m_enemyName = "Training Drone";
	[SerializeField]
	private int m_battleSoftGain = 250;
	[SerializeField]
	private long m_battleExpGain = 100;

	private FlowState m_state;
	private FlowData m_data;
	private TutorialPopup m_dialog;
	private bool m_dialogShown;
	// The data of the state the battle under way started in (its start moves the state on): it decides the results.
	// Forgotten once the battle scene is left.
	private FlowData m_battleData;

	public FlowData data
	{
		get
		{
			if (Application.loadedLevelName != "BattleScene")
			{
				m_battleData = null;
			}
			return m_battleData ?? m_data;
		}
	}

	public bool fakeStatistics
	{
		get { return data.fakeBattleResults; }
	}

	// Faked results change the local copy of the player's state only; the server never hears of them.
	public int fakeHard
	{
		get { return PlayerData.hardCurrency; }
		set { PlayerData.hardCurrency = value; }
	}

	public int fakeSoft
	{
		get { return PlayerData.softCurrency; }
		set { PlayerData.softCurrency = value; }
	}

	public int fakeLevel
	{
		get { return PlayerData.playerLevel; }
		set { PlayerData.playerLevel = value; }
	}

	public long fakeExperience
	{
		get { return PlayerData.playerExperience; }
		set { PlayerData.playerExperience = value; }
	}

	public List<string> fakeTechs
	{
		get { return PlayerData.techUnlocks; }
	}

	public bool CanClickHealth
	{
		get { return m_state >= FlowState.EditOwn; }
	}

	public bool ForcedTap
	{
		get { return m_data.forceModuleInfoTap; }
	}

	private static FTFHighlighter highlighter
	{
		get { return NonPersistentSingleton<FTFHighlighter>.Instance; }
	}

	protected override void Awake()
	{
		base.Awake();
		Enum.TryParse(PlayerPrefs.GetString(STATE_KEY), out m_state);
		m_data = CreateData(m_state);
	}

	public FlowState GetCurrentState()
	{
		return m_state;
	}

	public void ShowDialog(string text = null)
	{
		if (text == null)
		{
			if (m_state == FlowState.AllDone)
			{
				return;
			}
			m_dialogShown = true;
			text = Localizer.Instance.Convert("%FTF_" + m_state.ToString().ToUpper() + "%");
		}
		m_dialog = (TutorialPopup)PopupManager.Instance.InstantiateCustom(m_dialogPrefab);
		m_dialog.text = text;
	}

	public void HideDialog()
	{
		if (m_dialog != null)
		{
			Destroy(m_dialog.gameObject);
		}
	}

	public void TryExitHGTutorial()
	{
		if (m_state == FlowState.EditOwn)
		{
			Next();
		}
	}

	public string GetBattleShip()
	{
		return JsonConvert.SerializeObject(new Shipyard.SlotData
		{
			main = Resources.Load<TextAsset>("TutorialEnemy").text,
			support = string.Empty,
			playerName = m_enemyName
		});
	}

	private void Next()
	{
		m_state++;
		PlayerPrefs.SetString(STATE_KEY, m_state.ToString());
		m_data = CreateData(m_state);
		m_dialogShown = false;
		AnalyticsManager.Instance.TrackTutorial(m_state);
		if (m_state == FlowState.AllDone)
		{
			TrackerManager.Instance.SendEvent(TrackEventName.TE_TutorialFinish);
		}
	}

	// Every battle step but EditOwn (left by the health toggle) moves on when its battle starts.
	private void StartBattle()
	{
		FlowData battle = m_data;
		if (m_state != FlowState.EditOwn)
		{
			Next();
		}
		m_battleData = battle;
	}

	// The hand over the build screen: it drags the step's module from the picker to the first cell; while the
	// info tap is asked for, it beats on that module's button instead.
	private void ShowHand()
	{
		string module = m_state == FlowState.Build3 ? TUTORIAL_TECH : m_starterModules[0];
		ModuleButton button = Array.Find(FindObjectsOfType<ModuleButton>(), b => b.GetModulePrefab().name == module);
		if (ForcedTap)
		{
			NonPersistentSingleton<HelpModuleDrag>.Instance.ScaleAtPosition(button.transform.position, false);
		}
		else
		{
			NonPersistentSingleton<HelpModuleDrag>.Instance.DragPoints(button.transform, NonPersistentSingleton<ShipyardUI>.Instance.GetShipModuleSlotTransform(0, 0));
		}
	}

	private void ShowDialogOnce()
	{
		if (!m_dialogShown)
		{
			ShowDialog();
		}
	}

	private FlowData CreateData(FlowState state)
	{
		FlowData data = new FlowData();
		if (state == FlowState.AllDone)
		{
			return data;
		}
		data.OnEnterYard = ShowDialogOnce;
		data.isPracticeButtonVisible = false;
		data.fakeBattleResults = state < FlowState.Battle5;
		data.battleSoftGain = m_battleSoftGain;
		data.battleExpGain = m_battleExpGain;
		if (state < FlowState.Battle5)
		{
			data.isMainMenuInteractable = false;
			data.isMainMenuVisible = state >= FlowState.Tech1;
			data.isTechTreeButtonInteractable = false;
			data.isBuyButtonInteractable = state >= FlowState.BuyOwn;
			data.isBuildButtonInteractable = state >= FlowState.BuyOwn;
			data.isBattleButtonInteractable = false;
			data.isBuySlotButtonsActive = state >= FlowState.BuyOwn;
			data.isYardSlotButtonsActive = state >= FlowState.Buy2;
			data.canDragModulesOut = state >= FlowState.EditOwn;
			data.OnEnterBuild = () => highlighter.StopHighlight();
		}
		switch (state)
		{
			case FlowState.BuyFree:
				data.highlight = "buyship";
				data.isBuyButtonInteractable = true;
				data.canBuySlots = new List<int> { 0 };
				data.OnEnterBuy = () => highlighter.HighlightBuyButton();
				data.OnShipBought = Next;
				break;
			case FlowState.Build1:
			case FlowState.Build3:
				data.highlight = "buildbutton";
				data.isBuildButtonInteractable = true;
				data.isModuleCategoryForced = true;
				data.canUseModules = new List<string>(m_starterModules);
				data.OnShipBuilt = Next;
				data.OnEnterBuild += ShowHand;
				if (state == FlowState.Build3)
				{
					data.canUseModules.Add(TUTORIAL_TECH);
					data.forceModuleInfoTap = true;
					data.OnEnterYard += () => { PlayerMenu.Instance.DisableShipyardInteractable(); highlighter.HighlightBuildButton(); };
				}
				break;
			case FlowState.Tech1:
				data.highlight = "techtree";
				data.isTechTreeButtonInteractable = true;
				data.OnEnterTechTree = () => highlighter.HighlightNothing();
				data.OnTechUnlock = () => { Next(); PlayerMenu.Instance.OnlyShipyardInteractable(); highlighter.HighlightShipyardButton(); };
				break;
			case FlowState.Buy2:
				data.highlight = "buyship";
				data.highlightSlotPurchase = true;
				data.OnChangeSlot = slot => m_data.isBuyButtonInteractable = slot == 1;
				data.OnSlotPurchase = () => m_data.highlightSlotPurchase = false;
				data.OnEnterBuy = () => highlighter.HighlightBuyButton();
				data.OnShipBought = Next;
				break;
			case FlowState.BuyOwn:
				data.highlight = "buildbutton";
				data.OnShipBuilt = Next;
				break;
			default:
				data.highlight = "battlebutton";
				data.isBattleButtonInteractable = true;
				data.OnEnterYard += () => highlighter.HighlightBattleButton();
				data.OnBattleStart = StartBattle;
				break;
		}
		return data;
	}
}

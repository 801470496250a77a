/*
 * Runs the screen shown before a battle, where the player sees an opponent, may pay to reroll it,
 * and then fights it. Start either sends a StartBattleEvent at once with a scripted enemy, or asks
 * the server for an opponent through Reroll. OnEnemyShipLoaded builds the enemy ship, fills the
 * module-mix bars, frames the camera and starts the countdown. Update runs the countdown, calls
 * StartBattle and destroys this object when time runs out, and enables the reroll button only
 * while a ship is shown and the player can afford the price. Reroll and OnError attach and detach
 * the server callback, so each request is handled by exactly one OnEnemyShipLoaded or one OnError.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class RerollManager : NonPersistentSingleton<RerollManager>
{
    //GameData
    [SerializeField]
    private Ship m_shipPrefab;
    [SerializeField]
    private float m_countDownAmount = 5;
        
    //UI references
    [SerializeField]
    private Image m_timerProgressImage;
    [SerializeField]
    private Image m_ballistic;
    [SerializeField]
    private Image m_missile;
    [SerializeField]
    private Image m_laser;
    [SerializeField]
    private Image m_armor;
    [SerializeField]
    private Image m_shield;
    [SerializeField]
    private Text m_rerollCostText;
    [SerializeField]
    private Text m_enemyNameText;
    [SerializeField]
    private Text m_enemyClassText;
    [SerializeField]
    private GameObject m_loadingGraphic;
    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private Button m_rerollButton;
    [SerializeField]
    private Button m_fightButton;
    [SerializeField]
    private Button m_shopButton;
    [SerializeField]
    private Camera m_camera;
    
    //GameLogic
    private Shipyard.SlotData m_playerData;
    private Shipyard.SlotData m_enemyData;
    /// <summary>
    /// Seconds left before the battle starts; it only decreases while m_countingDown is true.
    /// </summary>
    private float m_countDownTime;
    private int m_rerollPrice;
    private int m_battleSlot;
    private bool m_countingDown;
    private bool m_canStartBattle = true;
    private Ship m_ship;
    private bool m_isPracticeMatch;
	/// <summary>
	/// Counts paid rerolls only and is reported in the StartBattleEvent.
	/// </summary>
	private int m_rerolls;

    void Start()
    {
		m_rerolls = 0;
        m_shopButton.interactable = false;
        // The slot and practice flag are cached here because Reroll passes them to every fetch.
        m_battleSlot = BattleManager.Instance.battleSlot;
        m_isPracticeMatch = BattleManager.Instance.isPracticeMatch;

        // In the scripted first-time flow the enemy comes from FirstTimeFlow's JSON, so the server
        // fetch, countdown and reroll UI are all skipped.
        if (FirstTimeFlow.Instance.fakeStatistics)
        {
            EventManager.Send<BattleManager.StartBattleEvent>(new BattleManager.StartBattleEvent {
                playerData = Shipyard.Instance.GetSlotData(m_battleSlot),
                enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(FirstTimeFlow.Instance.GetBattleShip())
            });
            return;
        }

        if (!m_isPracticeMatch)
        {
            BehaviourSingleton<UI.Doors>.Instance.Open();
        }

        // The first fetch skips the price check and is not counted as a reroll.
        Reroll(true, m_isPracticeMatch);
    }

    //Server callback
    private void OnEnemyShipLoaded(ServerManager.EnemyShipLoaded e)
    {
        // Detached straight away so one server response is handled once; Reroll attaches the
        // handler again for each new request.
        EventManager.Detach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
        m_countingDown = true;
        m_loadingGraphic.SetActive(false);
        int battleSlot = BattleManager.Instance.battleSlot;
        m_playerData = Shipyard.Instance.GetSlotData(battleSlot);
        m_enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(e.enemyJSON);
        m_rerollPrice = e.rerollPrice;
        m_rerollCostText.text = e.rerollPrice.ToString();

        // TypeNameHandling.None reads the main JSON as a plain dictionary, and only its
        // "blueprint" key is used to look up the support ship count.
        Dictionary<string, object> enemyShipData = JsonConvert.DeserializeObject<Dictionary<string, object>>(m_enemyData.main, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None
        });
        Data.Blueprint blueprint = Data.BlueprintDatabase.Instance.GetBlueprint((string)enemyShipData["blueprint"]);

        int supportShips = blueprint.supportShipCount;

        m_ship = Instantiate(m_shipPrefab);
        m_ship.mods = m_enemyData.mods;
        m_ship.LoadData(m_enemyData.main, true, true);

        m_enemyNameText.text = m_enemyData.playerName;
        m_enemyClassText.text = Utils.Localization.Localizer.Instance.Convert(m_ship.GetName());

        m_ship.transform.localPosition = new Vector3(0, 0, 0);
        m_ship.transform.localRotation = Quaternion.Euler(0, 0, 180);
        m_ship.isBeingBuilt = false;
        m_ship.HideGrid(true);

        m_ship.LoadGraphics(false, false);
        Dictionary<ModuleCategories, int> moduleData = m_ship.GetModuleDistributionData();
        int laser = moduleData[ModuleCategories.Energy];
        int missile = moduleData[ModuleCategories.Missile];
        int ballistic = moduleData[ModuleCategories.Ballistic];
        int shield = moduleData[ModuleCategories.Shield];
        int armor = moduleData[ModuleCategories.Armor];

        // Support ships count toward the bars once per support ship. For example, a support ship
        // with 2 missile modules and supportShipCount 3 adds 6 missiles.
        if (!string.IsNullOrEmpty(m_enemyData.support) && supportShips > 0)
        {
            Ship supportShip = Instantiate(m_shipPrefab);
            supportShip.mods = 0;
            supportShip.LoadData(m_enemyData.support, true, false);

            Dictionary<ModuleCategories, int> moduleSupportData = supportShip.GetModuleDistributionData();
            laser += moduleSupportData[ModuleCategories.Energy] * supportShips;
            missile += moduleSupportData[ModuleCategories.Missile] * supportShips;
            ballistic += moduleSupportData[ModuleCategories.Ballistic] * supportShips;
            shield += moduleSupportData[ModuleCategories.Shield] * supportShips;
            armor += moduleSupportData[ModuleCategories.Armor] * supportShips;

            // The support ship is built only to count its modules and is destroyed at once.
            Destroy(supportShip.gameObject);
        }

        // Each bar is its category's share of all modules. With laser 2, missile 2, ballistic 4,
        // shield 1 and armor 1, n is 10, so ballistic fills 0.4. Shield is scaled by 5, so it
        // fills 0.5.
        float n = laser + missile + ballistic + shield + armor;
        float bRatio = ballistic / n;
        float lRatio = laser / n;
        float mRatio = missile / n;
        float aRatio = armor / n;
        float sRatio = 5 * shield / n;

        m_ballistic.fillAmount = bRatio;
        m_missile.fillAmount = mRatio;
        m_laser.fillAmount = lRatio;
        m_armor.fillAmount = aRatio;
        m_shield.fillAmount = sRatio;

        // A practice match starts with zero time left, so the next Update starts the battle at
        // once.
        m_countDownTime = m_isPracticeMatch ? 0 : m_countDownAmount;
        m_countingDown = true;
        m_rerollButton.interactable = true;
        m_fightButton.interactable = true;

        m_animator.Play("RerollIconsPopup");
        float x = m_ship.gridSize.x;
        float y = m_ship.gridSize.y;
        // The casts avoid integer division. The grid width is divided by the aspect ratio so it
        // can be compared with the height.
        float aspect = (float)Screen.width / (float)Screen.height;
        float xRatio = x / aspect;
        float yRatio = y;
        // The orthographic size is the larger of the two, plus 20 percent. A 10×8 grid on a 16:9
        // screen gives xRatio 5.625 and yRatio 8, so the size is 9.6.
        float cameraSize = (xRatio > yRatio ? xRatio : yRatio) * 1.2f;

        float d = m_ship.gridSize.y;
        // The camera is lowered by a third of the grid height.
        m_camera.transform.position = new Vector3(0, -d / 3, -15);

        HOTween.To(m_camera, 0.5f, "orthographicSize", cameraSize);
    }

    private void Update()
    {
        if (m_countingDown)
        {
            m_countDownTime -= Time.deltaTime;
            m_timerProgressImage.fillAmount = m_countDownTime / m_countDownAmount;

            if (m_countDownTime <= 0)
            {
                StartBattle();
                // Destroy takes effect at the end of the frame, so the rest of this Update still
                // runs.
                Destroy(gameObject);
            }
        }

        // While no ship is shown, which is the case during a fetch, rerolling stays disabled. This
        // is what lets Reroll destroy m_ship without a null check.
        if (m_ship != null)
            m_rerollButton.interactable = PlayerData.hardCurrency >= m_rerollPrice;
        else
            m_rerollButton.interactable = false;
    }

    public void StartBattle()
    {
        // The flag makes sure the battle event is sent only once, even if the countdown and
        // another caller both reach this method.
        if (m_canStartBattle)
        {
            EventManager.Send<BattleManager.StartBattleEvent>(new BattleManager.StartBattleEvent {
                enemyData = m_enemyData,
                playerData = m_playerData,
                rerolls = m_rerolls
            });
        }
		m_canStartBattle = false;
    }

    //UI action
    internal void Reroll(bool isFirst = false, bool instant = false)
    {
        // Before the first load m_rerollPrice is still 0. Later calls need enough hard currency
        // for the last price the server reported.
        if (PlayerData.hardCurrency >= m_rerollPrice || isFirst)
        {
            if (!isFirst)
                m_rerolls++;

            m_countingDown = false;
            DebugWrapper.Log("Entering battle with slot " + m_battleSlot);

            // The handler is attached before the request is made, so it is already in place when
            // the response event arrives.
            EventManager.Attach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
            ServerManager.Instance.FetchBattle(m_battleSlot, m_isPracticeMatch, !isFirst, OnError);
            // The countdown is reset now but does not run until the next ship has loaded.
            m_countDownTime = m_countDownAmount;

            if (!isFirst)
            {
                Destroy(m_ship.gameObject);
                m_ship = null;
                m_animator.Play("RerollIconsHide");

                // The analytics entry records the price shown for this reroll.
                AnalyticsManager.Instance.TrackCurrencyUse("Reroll", m_rerollPrice, 0, null);
            }
            
            m_rerollButton.interactable = false;
            m_fightButton.interactable = false;
            m_loadingGraphic.SetActive(true);
        }
    }

    private void OnError(string result)
    {
        EventManager.Detach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
        // A failed fetch drops the pending callback and leaves through the doors to the PlayerMenu
        // scene.
        BehaviourSingleton<UI.Doors>.Instance.CloseAndChangeScene("PlayerMenu");
    }
}

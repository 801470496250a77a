/*
 * Drives the shipyard screen, where the player browses owned ship slots, buys ships into a slot,
 * edits a ship's modules, applies mods, repairs, trades and starts battles. UpdateShips rebuilds
 * the list of Ship objects, either from the saved slots or from a filtered blueprint list for
 * buying. PositionShips then lays the ships out in a row and gives the camera controller one
 * position, zoom size and interpolation step per entry. ShowSlot keys all buttons, page bubbles
 * and graphics loading off the shown index. The Show*UI methods switch panels and m_state, which
 * in turn picks the camera scalers, the click behaviour and what Escape does. Server calls report
 * back through EventManager handlers that detach themselves once they have run.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Holoville.HOTween;
using Newtonsoft.Json;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;

namespace UI
{
    #pragma warning disable 649
    /// <summary>
    /// Keeps the ship list, the support ships keyed by slot index, and the camera layout lists in
    /// step with each other; m_currentShownSlot indexes into all of them.
    /// </summary>
    public class ShipyardUI : NonPersistentSingleton<ShipyardUI>
    {
        /// <summary>
        /// Ships farther than this many list positions from the shown slot have their graphics
        /// disposed, and nearer ones have them loaded; with slot 3 shown, slot 20 (distance 17) is
        /// disposed and slot 18 (distance 15) is loaded.
        /// </summary>
        private const int SHIP_GRAPHICS_OFFSET_LOAD = 15;
        /// <summary>
        /// The active screen; it selects the camera scale factors in ConvertSizeToOrthoSize and
        /// PositionShips, the branch in ShipClicked and the Escape handling in Update.
        /// </summary>
        private enum States
        {
            Yard,
            Build,
            Buy,
            Mods
        }

        /// <summary>
        /// Localization keys that are resolved through Localizer.Convert before display; being
        /// serializable lets the inspector override them per scene.
        /// </summary>
        [System.Serializable]
        private class ShipyardUILocales
        {
            public string gameQuitId = "%QUIT_GAME%";
            public string gameQuitReallyId = "%QUIT_GAME_REALLY%";
            public string gameQuitYesId = "%YES%";
            public string gameQuitNoId = "%NO%";
            public string buyRequireLevelId = "%REQUIRE_LEVEL%";
            public string buyOrId = "%OR%";
            public string errorId = "%ERROR%";
            public string buildErrorNoGunsId = "%BUILD_ERROR_NO_GUNS%";
            public string buildErrorNoPowerId = "%BUILD_ERROR_NO_POWER%";
            public string buildErrorNoEnginesId = "%BUILD_ERROR_NO_ENGINES%";
            public string buildErrorEmptySlotsId = "%BUILD_ERROR_EMPTY_SLOTS%";
            public string buildErrirSupportNotFilledId = "%BUILD_ERROR_SUPPORT_NOT_FILLED%";
        }

        /// <summary>
        /// Marker event with no payload; OnShowShipGrid subscribes to it for a single delivery when
        /// a ship is shown while m_showShipGridAtStop is set.
        /// </summary>
        public class ShowShipGridEvent : EventManager.IEvent
        {
        }

        /// <summary>
        /// Set by ShowBuildUI, ShowModUI, ShowBuyUI and ShowYardUI; a new value only affects camera
        /// sizes once PositionShips runs again.
        /// </summary>
        private States m_state;
        [SerializeField]
        private Button m_buyButton;

        [SerializeField]
        private Button m_practiceButton;

        [SerializeField]
        private Button m_acceptButton;

        [SerializeField]
        private Button m_cancelButton;

        [SerializeField]
        private Image m_buyLock;

        [SerializeField]
        private Text m_buyLockText;

        [SerializeField]
        private Text m_buyLockCost;

        [SerializeField]
        private Ship m_shipPrefab;

        [SerializeField]
        private Image m_pageBubble;

        [SerializeField]
        private Button m_yardLeftButton;

        [SerializeField]
        private Button m_yardRightButton;

        [SerializeField]
        private Button m_buyLeftButton;

        [SerializeField]
        private Button m_buyRightButton;

        [SerializeField]
        private GameObject m_costPanel;

        [SerializeField]
        private RectTransform m_buildUI;

        [SerializeField]
        private RectTransform m_yardUI;

        [SerializeField]
        private RectTransform m_buyUI;

        [SerializeField]
        private RectTransform m_bubbleContainer;

        [SerializeField]
        private RectTransform m_modsUI;

        [SerializeField]
        private RectTransform m_mainToSupportButton;

        [SerializeField]
        private RectTransform m_supportToMainButton;

        [SerializeField]
        private ShipInfoPanel m_shipInfoPanel;

        [SerializeField]
        private GameObject m_repairContainer;

        [SerializeField]
        private Text m_repairTimer;

        [SerializeField]
        private TimeoutPopup m_repairPopup;

        [SerializeField]
        private Button m_battleButton;

        [SerializeField]
        private Button m_editButton;

        [SerializeField]
        private Button m_sellButton;

        [SerializeField]
        private Text m_buyCostText;



        [SerializeField]
        private GameObject m_emptySlotPrefab;

        [SerializeField]
        private Button m_unlockSlotButton;

        [SerializeField]
        private GameObject m_unlockSlotLockPrefab;

        [SerializeField]
        private Text m_unlockCostText;
        [SerializeField]
        private GameObject m_shipyardPlatformPrefab;

        [SerializeField]
        private Text m_repairCostText;

        [SerializeField]
        private float m_shipMoveDuration = 0.5f;

        [SerializeField]
        private Animator m_supportButtonAnimator;

        [SerializeField]
        private GameObject m_techNotificiationSprite;

        [SerializeField]
        private GameObject m_shipNotificationSprite;

        [SerializeField]
        private Button m_undoButton;

        [SerializeField]
        private Button m_modButton;

        [SerializeField]
        private SellShipAfterBattlePopup m_sellShipPopupPrefab;

        /// <summary>
        /// Page bubble colours: available for a ship with no running repair, unavailable while a
        /// repair timer runs, empty for a null slot, and chosen for the shown slot, which overrides
        /// the others.
        /// </summary>
        [SerializeField]
        private Color m_slotAvailableColor;

        [SerializeField]
        private Color m_slotUnavailableColor;

        [SerializeField]
        private Color m_slotEmptyColor;

        [SerializeField]
        private Color m_chosenSlotColor;

        [SerializeField]
        private ReplacePopup m_replacePopup;

        [SerializeField]
        private MeshRenderer m_hexBackgroundMeshRenderer;
        [SerializeField]
        private Color m_hexBackgroundYardColor;
        [SerializeField]
        private Color m_hexBackgroundBuyColor;
        [SerializeField]
        private GameObject m_sellIndicator;
        [SerializeField]
        private GameObject m_modsButton;
        [SerializeField]
        private TradeShipPopup m_tradeShipPopup;

		/// <summary>
		/// Set by ShowYardUI to the inverse of the first-time-flow flag that also shows the yard
		/// arrow buttons.
		/// </summary>
		public bool swipeDisabled { get; set; }

        /// <summary>
        /// True in build, mods and buy screens; while set, ShowSlot arranges for the grid to appear
        /// when the ShowShipGridEvent arrives.
        /// </summary>
        public bool showShipGridAtStop
        {
            get
            {
                return m_showShipGridAtStop;
            }
        }

        public float supportShipPadding
        {
            get
            {
                return m_supportShipPadding;
            }
        }

        /// <summary>
        /// Exposes the static shown index, which UpdateShips sets to -1 until the next ShowSlot.
        /// </summary>
        public int CurrentSlot
        {
            get
            {
                return m_currentShownSlot;
            }
        }

        private GameObject m_unlockSlotLock;

        /// <summary>
        /// Slot that a purchase will fill; SellShip records it from the shown yard slot before the
        /// buy list replaces m_ships, so it stays valid after the indices change meaning.
        /// </summary>
        private int m_buyIntoSlot;

        private bool m_showShipGridAtStop;
        /// <summary>
        /// Static, so it outlives this instance; ShowSlot records it only while the yard panel is
        /// active, and the return-to-yard paths reopen this slot.
        /// </summary>
        private static int m_lastSlot;
        /// <summary>
        /// Real-time deadline of the shown slot's repair; Update compares Time.realtimeSinceStartup
        /// against it each frame, and -1 means no repair is running.
        /// </summary>
        private float m_repairEndTime;
        private Vector3 m_oldMousePosition;
        private bool m_isDragging;
        private float m_mouseDragDelta;
        private bool m_canGoToCombat;
        /// <summary>
        /// Setting the counter back to 0 makes the next Update hit the value 1 again and rerun the
        /// return-to-yard sequence.
        /// </summary>
        public void ResetFrameLateHack()
        {
            m_frameLateHack = 0;
        }
        /// <summary>
        /// Counts Update calls; only the frame where it equals 1 runs GoBackToYard and the
        /// post-battle popups.
        /// </summary>
        private int m_frameLateHack = 0;
        /// <summary>
        /// Number of quit popups open; Escape in the yard opens one only when this is 0, and
        /// CloseQuitPopup decrements it.
        /// </summary>
        private int m_quitPopups = 0;

        /// <summary>
        /// Parallel to m_ships: entry i is the anchor position of list slot i, and m_cameraSizes
        /// holds its orthographic size; both are rebuilt by PositionShips.
        /// </summary>
        private List<Vector3> m_shipPositions = new List<Vector3>();
        private List<float> m_cameraSizes = new List<float>();

        private List<Ship> m_ships = new List<Ship>();
        private List<Image> m_pageBubbles = new List<Image>();

        /// <summary>
        /// Support ships keyed by their index in m_ships, and only slots whose ship has a support
        /// have an entry.
        /// </summary>
        private Dictionary<int, Ship> m_supportShips = new Dictionary<int, Ship>();
        private bool m_canSwipe = true;
        private bool m_isPractice = false;
        private float m_shipOffset = 30;
        private int m_newestSlot;
        /// <summary>
        /// Placeholder objects for open but empty yard slots, keyed by slot index so PositionShips
        /// can move them with the row.
        /// </summary>
        private Dictionary<int, GameObject> m_emptySlotGraphics = new Dictionary<int, GameObject>();
        private List<Vector3> m_cameraPositions = null;
        /// <summary>
        /// Multiplied by a ship's grid height to lift the camera's y per state, so taller ships get
        /// a higher camera.
        /// </summary>
        [SerializeField]
        private float m_yardCameraYScale;
        [SerializeField]
        private float m_buildCameraYScale;
        [SerializeField]
        private float m_buyCameraYScale;

        /// <summary>
        /// Per-state factors applied to width or height when converting a ship's size to an
        /// orthographic size.
        /// </summary>
        [SerializeField]
        private Vector2 m_cameraScaleBuy;
        [SerializeField]
        private Vector2 m_cameraScaleYard;
        [SerializeField]
        private Vector2 m_cameraScaleBuild;

		private List<GameObject> m_slotGraphics = new List<GameObject>();
		private string m_ratingString = "1";

		[SerializeField]
        private float m_supportShipPadding = 0.5f;
        [SerializeField]
        private float m_swipeDistance = 1.0f;
        [SerializeField]
        private float m_shipSlotPadding = 4f;
        /// <summary>
        /// Width reserved in the row for a null entry (empty or locked slot), to which slot padding
        /// is added.
        /// </summary>
        [SerializeField]
        private float m_emptySlotSize = 8;
        /// <summary>
        /// Placeholders are the localized require-level text, the required level and the localized
        /// "or" text.
        /// </summary>
        [SerializeField]
        private string buyLockTextStringFormat = "{0} {1}!\n{2}";
        [SerializeField]
        private string modificationsErrorStringFormat = "{0}\n";
        [SerializeField]
        private ShipyardUILocales locales;

        private string m_buyShipName;
        
        /// <summary>
        /// Converts a ship footprint to a camera orthographic size: the width is divided by the
        /// screen aspect so it is comparable to height, and the result is scaled, halved and
        /// floored at 6.
        /// </summary>
        public float ConvertSizeToOrthoSize(float x, float y)
		{
			float origX = x;
			float orthosize = NonPersistentSingleton<BuildCamera>.Instance.emptySlotZoomOutOrthosize;
			float aspect = (float)Screen.width / Screen.height;

			// An orthographic size measures height, so width is turned into height units; with a
			// 16:9 screen, a width of 16 becomes 9.
			x /= aspect;



			float xScaler = 1f;
			float yScaler = 1f;
			// In the Mods state no case matches, so both scalers stay at 1.
			switch(m_state)
			{
				case States.Buy:
					xScaler = m_cameraScaleBuy.x;
					yScaler = m_cameraScaleBuy.y;
					break;
				case States.Build:
					xScaler = m_cameraScaleBuild.x;
					yScaler = m_cameraScaleBuild.y;
					break;
				case States.Yard:
					xScaler = m_cameraScaleYard.x;
					yScaler = m_cameraScaleYard.y;
					break;
			}

			// Width drives the zoom only when it exceeds height by more than 2 and the raw width
			// is over 5; for example, x 32 and y 8 at 16:9 give 18 > 10, so the size is 18 times
			// xScaler.
			if (x > y + 2f && origX > 5)
			{
				orthosize = x * xScaler;
			}
			else
			{
				orthosize = y * yScaler;
			}
			float res = orthosize * 0.5f;
			// Halving turns the full extent into the half-height an orthographic size uses; with
			// scaler 1, 18 becomes 9, while anything below 6 is raised to 6.
			return (res < 6) ? 6 : res;
		}

		/// <summary>
		/// Lays the ships out left to right by accumulating widths and records one anchor, camera
		/// position and camera size per m_ships entry, then passes these to BuildCameraController.
		/// The results depend on m_state, so callers rerun it after changing state.
		/// </summary>
		private void PositionShips(float duration = 0.5f)
		{
			m_shipPositions = new List<Vector3>();
			m_cameraPositions = new List<Vector3>();
			m_cameraSizes = new List<float>();
			int i;
			float totalPos = 0;
			float pos = 0;


			float cameraYPosScale = 1f;
			switch(m_state)
			{
				case States.Yard:
					cameraYPosScale = m_yardCameraYScale;
					break;
				case States.Build:
					cameraYPosScale = m_buildCameraYScale;
					break;
				case States.Buy:
					cameraYPosScale = m_buyCameraYScale;
					break;
			}

			// All camera positions sit at this fixed depth in front of the ships.
			int cameraZ = -15;
            float padding = m_shipSlotPadding;

			for (i = 0; i < m_ships.Count; i++)
			{
				Ship supportShip;

				Ship ship = m_ships[i];
				if(ship != null)
				{
					// A main ship and its support share one anchor, with the pair centred on it.
					// With grid widths 10 and 6 and padding 0.5, width is 10.5 and supportWidth is
					// 6.5, so the main ship sits at -3.25 and the support at +5.25, and their
					// edges meet at x 2.
					if(m_supportShips.ContainsKey(i))
					{
						supportShip = m_supportShips[i];
						float width = ship.gridSize.x + m_supportShipPadding;
						float supportWidth = supportShip.gridSize.x + m_supportShipPadding;
						float halfShipWidth = width / 2;
						float distance = (supportWidth / 2) + width;
						float distanceCenter = (width + supportWidth) / 2;
						// Subtracting the half combined width recentres both offsets around the
						// anchor instead of its left edge.
						halfShipWidth -= distanceCenter;
						distance -= distanceCenter;

						Vector3 shipPos = new Vector3(halfShipWidth, 0, 0);
						Vector3 supportPos = new Vector3(distance, 0, 0);

						float horizontalSize = width + supportWidth + padding;

						// Each slot's anchor is the running total after adding its own span, and a
						// z offset of 0.01 per index keeps overlapping slots from z-fighting.
						Vector3 positionAdd = new Vector3(pos + horizontalSize, 0, i * 0.01f);

						// A duration of 0.01 or less places the ships at once, which UpdateShips
						// uses with 0; otherwise they tween.
						if(duration <= 0.01f)
						{
							ship.transform.position = positionAdd + shipPos;
							supportShip.transform.position = positionAdd + supportPos;
						}
						else
						{
							HOTween.To(ship.transform, duration, "position", positionAdd + shipPos);
							HOTween.To(supportShip.transform, duration, "position", positionAdd + supportPos);
						}

						m_shipPositions.Add(positionAdd);
						// The camera looks at the anchor's x, raised by the grid height times the
						// state's y scale.
						Vector3 cameraPosAdd = new Vector3(pos + horizontalSize, ship.gridSize.y * cameraYPosScale, cameraZ);
						m_cameraPositions.Add(cameraPosAdd);
						// The support padding is counted once less so the zoom fits both hulls,
						// with one gap between them.
						m_cameraSizes.Add(ConvertSizeToOrthoSize(width + supportWidth - m_supportShipPadding, ship.gridSize.y));
						pos += horizontalSize;
						totalPos += pos;
					}
					else
					{
						float width = ship.gridSize.x + padding;

						Vector3 positionAdd = new Vector3(pos + width, 0, i * 0.01f);

						if(duration <= 0.01f)
						{
							ship.transform.position = positionAdd;
						}
						else
						{
							HOTween.To(ship.transform, duration, "position", positionAdd);
						}

						m_shipPositions.Add(positionAdd);
						Vector3 cameraPosAdd = new Vector3(pos + width, ship.gridSize.y * cameraYPosScale, cameraZ);
						m_cameraPositions.Add(cameraPosAdd);
						m_cameraSizes.Add(ConvertSizeToOrthoSize(ship.gridSize.x, ship.gridSize.y));
						pos += width;
						totalPos += pos;
					}
				}
				else
				{
					// Empty and locked entries take a fixed width, and the camera uses the
					// empty-slot zoom with no y lift.
					float width = m_emptySlotSize + padding;

		            Vector3 positionAdd = new Vector3(pos + width, 0, i * 0.01f);

					if(m_emptySlotGraphics.ContainsKey(i))
					{
						HOTween.To(m_emptySlotGraphics[i].transform, duration, "position", positionAdd);
					}

		            m_shipPositions.Add(positionAdd);
		            Vector3 cameraPosAdd = new Vector3(pos + width, 0, cameraZ);
		            m_cameraPositions.Add(cameraPosAdd);
		            m_cameraSizes.Add(NonPersistentSingleton<BuildCamera>.Instance.emptySlotZoomOutOrthosize);
		            pos += width;
		            totalPos += pos;
		        }
            }

            // The unlock lock marker sits on the last anchor, which belongs to the trailing null
            // entry that UpdateShips adds when fewer than 10 slots exist.
            if(m_ships.Count < 10 && m_unlockSlotLock)
            {
                m_unlockSlotLock.transform.position = m_shipPositions[m_shipPositions.Count - 1];
            }

            // Evenly spaced steps from 0 to 1 for the camera controller; with 5 anchors they are
            // 0, 0.25, 0.5, 0.75 and 1.
            List<float> interpolationList = new List<float>();
            interpolationList.Add(0);
            for (i = 1; i < m_shipPositions.Count; i++)
            {
                interpolationList.Add((float)i / (m_shipPositions.Count - 1));
            }
			// Forcing the last step to 1 also covers a single anchor, where the loop adds nothing
			// and the lone 0 becomes 1.
			interpolationList[interpolationList.Count - 1] = 1f;

			// The three lists are passed in the same order that index i uses, so camera step i,
			// size i and position i all describe slot i.
			NonPersistentSingleton<BuildCameraController>.Instance.SetInterpolationSteps(interpolationList);
            NonPersistentSingleton<BuildCameraController>.Instance.SetCameraSizes(m_cameraSizes);
			NonPersistentSingleton<BuildCameraController>.Instance.SetPositions(m_cameraPositions);
		}

		/// <summary>
		/// ShowSlot is rerun when the server timers arrive, so that repair state and bubble colours
		/// use the loaded timers.
		/// </summary>
		private void Start()
		{
			
			EventManager.Attach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);

		}

		/// <summary>
		/// Orders blueprints by ascending required level, with equal levels comparing as 0, so
		/// List.Sort may put them in any order among themselves.
		/// </summary>
		private int BlueprintLevelSort(Data.Blueprint x, Data.Blueprint y)
		{
			if (x.requiredLevel < y.requiredLevel)
			{
				return -1;
			}
			return x.requiredLevel > y.requiredLevel ? 1 : 0;
		}

		/// <summary>
		/// Static, so the shown slot is shared by any instance and kept across scene reloads.
		/// </summary>
		private static int m_currentShownSlot = 0;

		private void OnDestroy()
		{
			EventManager.Detach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
		}

		/// <summary>
		/// Reshows the current slot so repair times and bubble colours reflect the timers just
		/// loaded.
		/// </summary>
		private void OnTimersLoaded(ServerManager.TimersLoadedEvent e)
		{
			ShowSlot(m_currentShownSlot);
		}

		private void CreatePageBubble()
		{
			Image image = Instantiate<Image>(m_pageBubble);
			image.transform.SetParent(m_bubbleContainer, false);
			image.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			m_pageBubbles.Add(image);
		}
        
		/// <summary>
		/// Centres the bubbles 40 units apart around the container's middle, each 20 by 20; three
		/// bubbles land at -40, 0 and 40.
		/// </summary>
		private void SetBubblePositions()
		{
			float distance = 40;
			float totalDistance = ((m_pageBubbles.Count - 1) / 2f) * distance;
			float pos = -totalDistance;
			foreach(Image image in m_pageBubbles)
			{
				image.rectTransform.offsetMin = new Vector2(pos - distance / 4f, -distance / 4);
				image.rectTransform.offsetMax = new Vector2(pos + distance / 4f, distance / 4);
				pos += distance;
			}
		}
		/// <summary>
		/// Re-enables swiping once the ships have had time to finish their move tween.
		/// </summary>
		private IEnumerator EnableSwipeAfterMovement()
		{
			yield return new WaitForSeconds(m_shipMoveDuration);
			m_canSwipe = true;
		}

		/// <summary>
		/// Detaches itself first, so one event shows the grid only once; the next ShowSlot has to
		/// attach again.
		/// </summary>
		private void OnShowShipGrid(ShowShipGridEvent e)
		{
			EventManager.Detach<ShowShipGridEvent>(OnShowShipGrid);
			if(m_ships[m_currentShownSlot] != null)
			{
				m_ships[m_currentShownSlot].ShowGrid(false);
				if(m_supportShips.ContainsKey(m_currentShownSlot))
				{
					m_supportShips[m_currentShownSlot].ShowGrid(false);
				}
			}
		}

		/// <summary>
		/// Makes the given index the shown slot: it moves the camera, sets every button's
		/// interactable state, colours the bubbles, loads or disposes graphics by distance and
		/// fills the info panel. The last index gets the unlock-slot treatment.
		/// </summary>
		public void ShowSlot(int slot)
		{
			// The camera move comes before the range check, so an out-of-range index still reaches
			// the camera controller but changes nothing else.
			NonPersistentSingleton<BuildCameraController>.Instance.SetPosition(slot);

			FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;

			if(slot < 0 || slot >= m_ships.Count)
			{
				return;
			}

			// The sell marker applies only to real shipyard slots outside the buy screen, because
			// in the buy screen indices refer to blueprints.
			if(!m_buyUI.gameObject.activeInHierarchy && slot < BehaviourSingleton<Shipyard>.Instance.GetNumberOfSlots())
			{
				m_sellIndicator.SetActive(BehaviourSingleton<Shipyard>.Instance.GetSlotData(slot).canSell);
			}
			else
			{
				m_sellIndicator.SetActive(false);
			}

			// Arrow buttons are only updated once the first-time flow has reached BuyOwn; before
			// that, they keep whatever state the flow set.
			if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.BuyOwn)
			{
				m_yardLeftButton.interactable = slot > 0;
				m_yardRightButton.interactable = slot < m_ships.Count - 1;
				m_buyLeftButton.interactable = slot > 0;
				m_buyRightButton.interactable = slot < (m_shipPositions.Count - 1);
			}

			// The final index is the unlock-slot position, so the next slot's price is shown,
			// based on the number of open slots, and combat, sell and edit are disabled.
			if(slot >= m_ships.Count - 1)
			{
				NonPersistentSingleton<BuildCamera>.Instance.ship = null;
				if(m_unlockSlotLock != null)
				{
					m_unlockSlotLock.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
				}
				m_unlockCostText.gameObject.SetActive(true);
				m_unlockCostText.text = 
					BehaviourSingleton<Settings>.Instance.GetNextSlotCost(
					BehaviourSingleton<Shipyard>.Instance.slotsOpen).ToString();
				m_canGoToCombat = false;
				m_battleButton.interactable = false;
				m_sellButton.interactable = false;
				m_editButton.interactable = false;
			}
			else
			{
				m_unlockCostText.gameObject.SetActive(false);
				
				m_sellButton.interactable = data.isBuyButtonInteractable;
				m_editButton.interactable = data.isBuildButtonInteractable;
			}

			// Moving to another slot blocks swiping until the coroutine below re-enables it after
			// the move duration.
			if(m_currentShownSlot != slot)
			{
				m_canSwipe = false;
			}
            if(gameObject.activeSelf)
            {
                StartCoroutine(EnableSwipeAfterMovement());
            }

            // Only yard visits update the remembered slot and repair deadline, so browsing in buy
            // mode does not overwrite them.
            if(m_yardUI.gameObject.activeSelf)
			{
				m_lastSlot = slot;
				m_repairEndTime = BehaviourSingleton<Shipyard>.Instance.GetRepairEndTime(slot);
			}
			m_currentShownSlot = slot;


			// Lets the first-time flow react to every slot change, including reshowing the same
			// slot.
			if(data.OnChangeSlot != null)
			{
				data.OnChangeSlot(m_currentShownSlot);
			}

            if(PlayerData.playerLevel >= 2 && data.highlightSlotPurchase)
            {
                if(m_currentShownSlot == 0)
                {
                    NonPersistentSingleton<FTFHighlighter>.Instance.HighlightRightArrow();
                }
                else if(m_currentShownSlot == 1)
                {
                    NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBuySlot();
                }
            }

            // Every entry is refreshed, not just the shown one, because graphics loading and
            // bubble colour depend on the distance from and state of the new slot.
            for(int i = 0; i < m_ships.Count; i++)
			{
				int dif = Mathf.Abs(i - m_currentShownSlot);

				// A slot shows as unavailable while its repair deadline is still ahead of real
				// time, and null entries override this with the empty colour.
				Color bubbleColor = (BehaviourSingleton<Shipyard>.Instance.GetRepairEndTime(i) > Time.realtimeSinceStartup) ? m_slotUnavailableColor : m_slotAvailableColor;
				if(m_ships[i] == null)
				{
					bubbleColor = m_slotEmptyColor;
				}
				m_pageBubbles[i].color = bubbleColor;


				if(m_ships[i] != null)
				{
					m_ships[i].HideGrid(true);
					m_ships[i].isBeingBuilt = false;
					// Main and support graphics use the same distance rule, so a pair is always
					// loaded or disposed together.
					if(dif > SHIP_GRAPHICS_OFFSET_LOAD)
					{
						m_ships[i].DisposeGraphics();
					}
					else
					{
						m_ships[i].LoadGraphics();
					}

					if(m_supportShips.ContainsKey(i))
					{

						m_supportShips[i].isSupport = true;
						m_supportShips[i].HideGrid(true);
						m_supportShips[i].isBeingBuilt = false;
						if(dif > SHIP_GRAPHICS_OFFSET_LOAD)
						{
							m_supportShips[i].DisposeGraphics();
						}
						else
						{
							m_supportShips[i].LoadGraphics();
						}
					}
				}
			}

			// Applied after the loop so the shown slot's bubble overrides its availability colour.
			m_pageBubbles[m_currentShownSlot].color = m_chosenSlotColor;

			Ship ship = m_ships[m_currentShownSlot];
			if (ship != null)
			{
				m_modButton.gameObject.SetActive(ship.ModCount() > 0);
				// Seeing the ship whose raw name is stored under NewShip clears that marker.
				if(PlayerPrefs.GetString("NewShip").Equals(ship.GetRawName()))
				{
					PlayerPrefs.SetString("NewShip", string.Empty);
				}
				ship.HideGrid(true);
				// Battle needs a valid main ship and, if a support exists, a valid support too; a
				// slot with no support counts as filled.
				bool supportFilled = !m_supportShips.ContainsKey(m_currentShownSlot) || m_supportShips[m_currentShownSlot].isValid;
				m_canGoToCombat = ship.isValid && supportFilled;
				m_battleButton.interactable = m_canGoToCombat;
				// Ships above the player's level show a lock with the hard-currency price instead
				// of the normal buy button.
				m_buyLock.gameObject.SetActive(ship.requiredLevel > PlayerData.playerLevel);
				m_buyLockText.gameObject.SetActive(ship.requiredLevel > PlayerData.playerLevel);

				m_buyLockText.text = string.Format(buyLockTextStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.buyRequireLevelId), ship.requiredLevel, Localizer.Instance.Convert(locales.buyOrId));
				m_buyLockCost.text = ship.hardCost.ToString();
				m_buyButton.gameObject.SetActive(ship.requiredLevel <= PlayerData.playerLevel);

				// When the flow lists allowed slots, buying is possible only in those slots; when
				// the list is null, the button is left as it was.
				if(data.canBuySlots != null)
				{
					m_buyButton.interactable = false;
					if(data.canBuySlots.Contains(m_currentShownSlot))
					{
						m_buyButton.interactable = true;
					}
				}

				m_shipInfoPanel.isLocked = false;
				m_shipInfoPanel.isEmpty = false;
				m_shipInfoPanel.ship = ship;
				m_shipInfoPanel.canOpen = true;
				m_buyCostText.text = ship.GetCost().ToString();

				// Stops any running camera tween, such as the empty-slot move below, before the
				// zoom to this ship begins.
				HOTween.Kill(Camera.main.transform);

				m_unlockSlotButton.gameObject.SetActive(false);
				NonPersistentSingleton<BuildCamera>.Instance.ship = ship;

				NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
				// The grid is shown by the handler when the event arrives, not here, so it appears
				// after the camera move.
				if(m_showShipGridAtStop)
				{
					EventManager.Attach<ShowShipGridEvent>(OnShowShipGrid);
				}
				NonPersistentSingleton<ModuleUIHandler>.Instance.ship = ship;

				int durability = ship.durability;
				// The bar gets the ship's maximum durability and the slot's current durability
				// from the Shipyard.
				NonPersistentSingleton<DurabilityBar>.Instance.SetSegments(durability, BehaviourSingleton<Shipyard>.Instance.GetDurability(slot));
			}
			else
			{
				m_modButton.gameObject.SetActive(false);
				NonPersistentSingleton<DurabilityBar>.Instance.SetSegments(0, 0);
				// Empty slots have no ship for the zoom to target, so the camera tweens to the
				// stored anchor for this slot.
				HOTween.To(Camera.main.transform, 0.55f, "position", m_cameraPositions[slot]);
				NonPersistentSingleton<BuildCamera>.Instance.ship = null;
				NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
				m_unlockSlotButton.gameObject.SetActive(false);

				// Indices before the last are empty purchasable slots; the last is the locked
				// slot, where the unlock button is shown.
				if(m_currentShownSlot < m_ships.Count - 1)
				{
					m_shipInfoPanel.isEmpty = true;
				}
				else
				{
					m_unlockSlotButton.gameObject.SetActive(true);
					m_shipInfoPanel.isLocked = true;
				}
				m_shipInfoPanel.ship = null;
				m_shipInfoPanel.canOpen = false;
				m_shipInfoPanel.Close();
				m_canGoToCombat = false;
				m_battleButton.interactable = false;
				m_editButton.interactable = false;
			}
		}

		/// <summary>
		/// IndexOf gives -1 for a ship that is not listed, so such a ship matches only while the
		/// shown index is also -1.
		/// </summary>
		public bool IsSelectedShip(Ship ship)
		{
			return m_ships.IndexOf(ship) == m_currentShownSlot;
		}

		/// <summary>
		/// Clamps at the last entry, so pressing next on the final slot reshows it.
		/// </summary>
		public void NextShip()
		{
			m_canSwipe = false;
			int nextShip = m_currentShownSlot + 1;
			if(nextShip < m_ships.Count)
			{
				ShowSlot(nextShip);
			}
			else
			{
				ShowSlot(m_ships.Count - 1);
			}
		}

		/// <summary>
		/// Clamps at 0, so pressing previous on the first slot reshows it.
		/// </summary>
		public void PreviousShip()
		{
			m_canSwipe = false;
			int prevShip = m_currentShownSlot - 1;
			if(prevShip >= 0)
			{
				ShowSlot(prevShip);
			}
			else
			{
				ShowSlot(0);
			}
		}

		/// <summary>
		/// Enters the build screen for the shown ship; with a support, ShowMainShip starts on the
		/// main hull and enables the switch button, otherwise both switch buttons are hidden.
		/// </summary>
		public void EditShip()
		{
			if(m_ships[m_currentShownSlot] != null)
			{
				NonPersistentSingleton<BuildCameraController>.Instance.Disable();
				m_ships[m_currentShownSlot].ShowGrid(false);
				m_ships[m_currentShownSlot].CancelHighlight();
				m_ships[m_currentShownSlot].isMainPlayer = true;
				m_ships[m_currentShownSlot].SetUIPowerPercentage();
				ShowBuildUI();
				// ShowMainShip indexes m_supportShips, so it must only be called for slots that
				// have a support entry.
				if(m_supportShips.ContainsKey(m_currentShownSlot))
				{
					m_supportShips[m_currentShownSlot].ShowGrid(false);
					ShowMainShip();
				}
				else
				{
					m_ships[m_currentShownSlot].isBeingBuilt = true;
					m_supportToMainButton.gameObject.SetActive(false);
					m_mainToSupportButton.gameObject.SetActive(false);
					NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
				}
			}
        }

		/// <summary>
		/// Pays hard currency to finish the shown slot's repair at once, using the price that
		/// Update last wrote to the repair cost text; the result comes back in OnShipRepaired.
		/// </summary>
		public void RepairShip()
		{
			// The text holds an integer because Update writes it with
			// Mathf.CeilToInt(...).ToString().
			int hardCost = System.Convert.ToInt32(m_repairCostText.text);
			if(PlayerData.hardCurrency >= hardCost)
			{
				EventManager.Attach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
				PopupManager.Instance.ShowLoadPopup();
				BehaviourSingleton<ServerManager>.Instance.InstantRepair(m_currentShownSlot, System.Convert.ToInt32(m_repairCostText.text));
				if(m_ships[m_currentShownSlot] != null)
				{
					// The local timer is cleared before the server responds, so Update stops
					// showing the repair panel at once.
					BehaviourSingleton<Shipyard>.Instance.SetTimer(m_currentShownSlot, -1);
					m_repairEndTime = -1;
				}
			}
			else
			{
				PopupManager.Instance.ShowNotEnoughHard();
			}
		}

		/// <summary>
		/// Handles the repair response: currencies always take the server's values, and on success
		/// the slot's durability is set to the ship's full durability.
		/// </summary>
		public void OnShipRepaired(ServerManager.ShipRepairedEvent e)
		{
			EventManager.Detach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
			PopupManager.Instance.HideLoadPopup();
			// The server's balances are applied even on failure, so the client matches the server
			// either way.
			PlayerData.softCurrency = e.newSoftValue;
			PlayerData.hardCurrency = e.newHardValue;
			if(e.success)
			{
				BehaviourSingleton<Shipyard>.Instance.SetDurability(m_currentShownSlot, m_ships[m_currentShownSlot].durability);
				NonPersistentSingleton<DurabilityBar>.Instance.SetSegments(m_ships[m_currentShownSlot].durability, m_ships[m_currentShownSlot].durability);
				PopupManager.Instance.ShowCustomPopup(Instantiate<TimeoutPopup>(m_repairPopup), false);

				BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("Repair", e.hardUsed, e.softUsed, null);
            }
			else
			{
				PopupManager.Instance.ShowOkPopup(BehaviourSingleton<Localizer>.Instance.Convert(locales.errorId), e.reason, "OK", null);
			}
		}

		/// <summary>
		/// The popup shows the hard currency reward for trading the shown ship; the shown slot must
		/// hold a ship.
		/// </summary>
		public void ShowTradeShipPopup()
		{
			TradeShipPopup tradePopup = Instantiate<TradeShipPopup>(m_tradeShipPopup);
			tradePopup.rewardAmount = m_ships[m_currentShownSlot].hardRewardForTrade;
			PopupManager.Instance.ShowCustomPopup(tradePopup, false);
		}

		/// <summary>
		/// The sell event handler is attached before the request, and ShipSoldError detaches it if
		/// the server reports an error.
		/// </summary>
		public void TradeShip()
		{
			EventManager.Attach<ServerManager.ShipSellEvent>(OnShipSold);
			BehaviourSingleton<ServerManager>.Instance.SellShip(m_currentShownSlot, ShipSoldError);
		}

		private void ShipSoldError(string result)
		{
			EventManager.Detach<ServerManager.ShipSellEvent>(OnShipSold);
			PopupManager.Instance.ShowOkPopup(BehaviourSingleton<Localizer>.Instance.Convert(locales.errorId), result, "OK", null);
		}

		/// <summary>
		/// Records the analytics, applies the new balances, empties the slot's modules and clears
		/// its sell flag.
		/// </summary>
		private void OnShipSold(ServerManager.ShipSellEvent e)
		{
			// The blueprint name is read from the saved slot data before ClearShip overwrites that
			// data.
			Dictionary<string, object> json = JsonConvert.DeserializeObject<Dictionary<string, object>>(BehaviourSingleton<Shipyard>.Instance.GetMainShipData(m_currentShownSlot));
			DebugWrapper.Log("selling "+(string)json["blueprint"]);
			// The gain is the new hard value minus the current one, so it is computed before
			// PlayerData is updated.
			BehaviourSingleton<AnalyticsManager>.Instance.TrackHardGain("SellShip", (string)json["blueprint"], e.newHardValue-PlayerData.hardCurrency);
			PlayerData.softCurrency = e.newSoftValue;
			PlayerData.hardCurrency = e.newHardValue;
			ClearShip(m_currentShownSlot);
			BehaviourSingleton<Shipyard>.Instance.SetSlotSell(false, m_currentShownSlot);
			m_sellIndicator.SetActive(false);
			EventManager.Detach<ServerManager.ShipSellEvent>(OnShipSold);
		}

		/// <summary>
		/// Starts buying into the shown slot: it records the target slot and the localized name of
		/// any ship that would be replaced (null for an empty slot) and opens the category
		/// selector.
		/// </summary>
		public void SellShip()
		{
			if(!m_sellButton.interactable)
			{
				return;
			}
			// m_buyIntoSlot must be set here because the buy list will later reuse m_ships indices
			// for blueprints.
			m_buyIntoSlot = m_currentShownSlot;
			if(m_ships[m_buyIntoSlot] != null)
			{
				m_buyShipName = Localizer.Instance.Convert(m_ships[m_buyIntoSlot].GetName());
			}
			else
			{
				m_buyShipName = null;
			}
			NonPersistentSingleton<ShipPurchaseCategorySelector>.Instance.Show();
		}

		public void ShowReplacePrompt()
		{
		}

		/// <summary>
		/// Buys the blueprint shown in the buy list into m_buyIntoSlot. With spendHC, the hard cost
		/// of the shortfall is checked; otherwise the soft currency must cover the price, or the
		/// not-enough-soft popup offers BuyShipSpendHard.
		/// </summary>
		public void ActuallyBuyShip(bool spendHC = false, bool buyWithHC = false)
		{
			Ship ship = m_ships[m_currentShownSlot];
			// GetHardCost receives the current soft balance, so the hard price depends on how much
			// soft currency the player already has.
			int hardCost = ship.GetHardCost(PlayerData.softCurrency);
			if(spendHC && PlayerData.hardCurrency < hardCost)
			{
				PopupManager.Instance.ShowNotEnoughHard();
				return;
			}

			if(PlayerData.softCurrency >= ship.GetCost() || spendHC)
			{
				int softUsed = ship.GetCost();
				int hardUsed = 0;
				// When paying with hard currency, all current soft currency is recorded as spent
				// along with the hard cost.
				if(spendHC)
				{
					hardUsed = ship.GetHardCost(PlayerData.softCurrency);
					softUsed = PlayerData.softCurrency;
				}
				BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("ShipPurchase", hardUsed, softUsed, ship.blueprintId);
                BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_BuyShip, "Ship", ship.blueprintId);
				PopupManager.Instance.ShowLoadPopup();
				EventManager.Attach<ServerManager.ShipPurchaseEvent>(OnShipPurchase);
				// The third argument is false for a normal purchase and true for the locked
				// hard-currency purchase in ActuallyBuyLocked.
				BehaviourSingleton<ServerManager>.Instance.PurchaseShip(ship.blueprintId, m_buyIntoSlot, false);
			}
			else
			{
				// The popup gets the current soft balance and the hard price, and BuyShipSpendHard
				// repeats this method with spendHC set.
				PopupManager.Instance.ShowNotEnoughSoft(PlayerData.softCurrency, hardCost, BuyShipSpendHard);
			}
		}

		/// <summary>
		/// Buys straight away when the target slot is empty, the flow is at or before BuyFree, or
		/// hard currency is requested; otherwise a replace popup names the ship that would be
		/// replaced.
		/// </summary>
		public void BuyShip(bool spendHC = false)
		{
			if(m_buyShipName == null || BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() <= FirstTimeFlow.FlowState.BuyFree || spendHC)
			{
				ActuallyBuyShip(spendHC);
				return;
			}

			ReplacePopup popup = Instantiate<ReplacePopup>(m_replacePopup);
			popup.SetHardUsageAndName(spendHC, m_buyShipName, false);

			PopupManager.Instance.ShowCustomPopup(popup, true);
		}

		public void BuyShipSpendHard()
		{
			ActuallyBuyShip(true);
		}

		/// <summary>
		/// Buys a blueprint above the player's level for its full hard cost, with no soft currency
		/// counted.
		/// </summary>
		public void ActuallyBuyLocked()
		{
			Ship ship = m_ships[m_currentShownSlot];
			if(PlayerData.hardCurrency >= ship.hardCost)
			{
                int softAmount = 0;
                int hardAmount = ship.hardCost;
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("LockedShip", hardAmount, softAmount, m_ships[m_currentShownSlot].blueprintId);
                BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_BuyShip, "Ship", ship.blueprintId);
                PopupManager.Instance.ShowLoadPopup();
				EventManager.Attach<ServerManager.ShipPurchaseEvent>(OnShipPurchase);
				BehaviourSingleton<ServerManager>.Instance.PurchaseShip(ship.blueprintId, m_buyIntoSlot, true);
			}
			else
			{
				PopupManager.Instance.ShowNotEnoughHard();
			}
		}

		/// <summary>
		/// Same replace-confirmation rule as BuyShip, but the popup is set for hard currency and a
		/// locked ship.
		/// </summary>
		public void BuyLocked()
		{
			if(m_buyShipName == null)
			{
				ActuallyBuyLocked();
				return;
			}
			ReplacePopup popup = Instantiate<ReplacePopup>(m_replacePopup);
			popup.SetHardUsageAndName(true, m_buyShipName, true);
			PopupManager.Instance.ShowCustomPopup(popup, false);
		}

		/// <summary>
		/// Handles the purchase response; the iteration count of the target slot is reset and
		/// balances updated before success is checked.
		/// </summary>
		private void OnShipPurchase(ServerManager.ShipPurchaseEvent e)
		{
			EventManager.Detach<ServerManager.ShipPurchaseEvent>(OnShipPurchase);
			BehaviourSingleton<Shipyard>.Instance.ResetIterationCount(m_buyIntoSlot);
			PlayerData.softCurrency = e.newSoftValue;
			PlayerData.hardCurrency = e.newHardValue;
			PopupManager.Instance.HideLoadPopup();
			if(e.success)
			{
				FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
				if(data.OnShipBought != null)
				{
					data.OnShipBought();
				}
			}
			else
			{
				PopupManager.Instance.ShowOkPopup(BehaviourSingleton<Localizer>.Instance.Convert(locales.errorId), e.reason, "OK", null);
			}
		}

		/// <summary>
		/// Switches to the build screen: camera browsing is disabled, only the build panel is
		/// shown, and the menu bar is hidden. The first-time flow may then hide accept, lock cancel
		/// or hide practice.
		/// </summary>
		private void ShowBuildUI()
		{
			NonPersistentSingleton<DailyQuest>.Instance.gameObject.SetActive(false);
			m_state = States.Build;
			NonPersistentSingleton<BuildCameraController>.Instance.Disable();
            if(PlayerData.playerLevel >= 3)
            {
                NonPersistentSingleton<FTFHighlighter>.Instance.StopHighlight();
            }
			NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
			m_bubbleContainer.gameObject.SetActive(false);
			// Grid display on arrival is on, so later ShowSlot calls reveal the grid in this
			// screen.
			m_showShipGridAtStop = true;
			m_modsUI.gameObject.SetActive(false);
			m_buildUI.gameObject.SetActive(true);
			m_yardUI.gameObject.SetActive(false);
			m_buyUI.gameObject.SetActive(false);
			m_shipInfoPanel.gameObject.SetActive(false);
			PlayerMenu.Instance.HideMenuBar();

			FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
			if(data.OnEnterBuild != null)
			{
				data.OnEnterBuild();
			}

			// Hiding accept also disables cancel, which leaves the flow's next step as the only
			// way out.
			if(data.hideBuildAccept)
			{
				HideBuildAccept();
				m_cancelButton.interactable = false;
			}

			if(!data.isPracticeButtonVisible)
			{
				m_practiceButton.gameObject.SetActive(false);
			}

		}

		/// <summary>
		/// Switches to the mods screen; unlike build, it leaves the flow callbacks alone and moves
		/// a support ship 40 units right of its main hull.
		/// </summary>
		public void ShowModUI()
		{
			NonPersistentSingleton<DailyQuest>.Instance.gameObject.SetActive(false);
			m_state = States.Mods;
			NonPersistentSingleton<BuildCameraController>.Instance.Disable();
            if(PlayerData.playerLevel >= 3)
            {
                NonPersistentSingleton<FTFHighlighter>.Instance.StopHighlight();
            }
			NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
			m_bubbleContainer.gameObject.SetActive(false);
			m_showShipGridAtStop = true;
			m_modsUI.gameObject.SetActive(true);
			m_buildUI.gameObject.SetActive(false);
			m_yardUI.gameObject.SetActive(false);
			m_buyUI.gameObject.SetActive(false);
			m_shipInfoPanel.gameObject.SetActive(false);
			PlayerMenu.Instance.HideMenuBar();

			// The shown slot's anchor with z set to 0 places the main ship, and the support is
			// offset so both hulls stay visible.
			if(m_supportShips.ContainsKey(m_currentShownSlot))
			{
				Vector3 shipPos = m_shipPositions[m_currentShownSlot];
				shipPos.z = 0;
				HOTween.To(m_ships[m_currentShownSlot].transform, 1f, "position", shipPos);
				HOTween.To(m_supportShips[m_currentShownSlot].transform, 1f, "position", shipPos + new Vector3(40f, 0, 0));
                NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
			}
		}

		public void HideBuildAccept()
		{
			m_costPanel.SetActive(false);
		}

		public void ShowBuildAccept()
		{
			m_costPanel.SetActive(true);
		}

		/// <summary>
		/// Switches to the buy screen: background colour, camera browsing, buy panel, and the info
		/// panel moved up. The flow decides whether the slot arrows show and may run its enter-buy
		/// callback.
		/// </summary>
		public void ShowBuyUI()
		{
			NonPersistentSingleton<DailyQuest>.Instance.gameObject.SetActive(false);
			m_hexBackgroundMeshRenderer.material.color = m_hexBackgroundBuyColor;
			m_state = States.Buy;
			NonPersistentSingleton<BuildCameraController>.Instance.Enable();
			BehaviourSingleton<Achievements>.Instance.SetSeenShip(1);
			// Tells the camera it is in buying mode; ShowYardUI sets this back to false.
			NonPersistentSingleton<BuildCamera>.Instance.isBuyingShip = true;
			NonPersistentSingleton<FTFHighlighter>.Instance.StopHighlight();
			m_shipInfoPanel.gameObject.SetActive(true);
			m_showShipGridAtStop = true;
			m_modsUI.gameObject.SetActive(false);
			m_buildUI.gameObject.SetActive(false);
			m_yardUI.gameObject.SetActive(false);
			m_buyUI.gameObject.SetActive(true);
			NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
			PlayerMenu.Instance.HideMenuBar();
			m_shipInfoPanel.MoveUp();
			m_bubbleContainer.gameObject.SetActive(true);

			FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
			m_buyLeftButton.gameObject.SetActive(data.isBuySlotButtonsActive);
			m_buyRightButton.gameObject.SetActive(data.isBuySlotButtonsActive);

			if(data.OnEnterBuy != null)
			{
				data.OnEnterBuy();
			}

		}

		/// <summary>
		/// Returns to the yard: clears the practice flag, turns grid display on arrival off, shows
		/// the yard panel and the menu bar, then re-lays out the ships so camera sizes use the yard
		/// scalers.
		/// </summary>
		public void ShowYardUI()
		{
			NonPersistentSingleton<DailyQuest>.Instance.gameObject.SetActive(true);
			m_hexBackgroundMeshRenderer.material.color = m_hexBackgroundYardColor;
			m_state = States.Yard;
			NonPersistentSingleton<BuildCameraController>.Instance.Enable();
            NonPersistentSingleton<BuildCamera>.Instance.isBuyingShip = false;
            m_isPractice = false;
			m_showShipGridAtStop = false;

            // Checking m_buildUI for null lets this run even when the build panel has been
            // destroyed.
            if(m_buildUI != null && m_buildUI.gameObject != null)
            {
			    m_buildUI.gameObject.SetActive(false);
            }
			m_modsUI.gameObject.SetActive(false);
			m_yardUI.gameObject.SetActive(true);
			m_buyUI.gameObject.SetActive(false);
			m_shipInfoPanel.gameObject.SetActive(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.BuyOwn);
			NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip(0);
			PlayerMenu.Instance.ShowMenuBar();
			m_shipInfoPanel.MoveDown();
			m_bubbleContainer.gameObject.SetActive(true);
			// Removes mod highlights, mod previews and the grid from the ship that was on show
			// before leaving the other screen.
			Ship ship = GetCurrentShip();
			if(ship != null)
			{
				ship.HighLightMod(0);
				ship.HidePreviewMods();
				ship.HideGrid(false);
			}

			// m_state is already Yard here, so ConvertSizeToOrthoSize uses the yard scalers for
			// the new camera sizes.
			PositionShips(0.5f);

			m_modsButton.gameObject.SetActive(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.Mods0);

			FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;

			m_yardLeftButton.gameObject.SetActive(data.isYardSlotButtonsActive);
			m_yardRightButton.gameObject.SetActive(data.isYardSlotButtonsActive);
			// Swiping is allowed exactly when the flow shows the yard arrow buttons.
			swipeDisabled = !data.isYardSlotButtonsActive;

			if(data.OnEnterYard != null)
			{
				data.OnEnterYard();
			}
		}
        
		/// <summary>
		/// Switches editing to the support ship: the module handler and camera target it, the main
		/// ship moves 40 units left, and the back-to-main button appears, which Undo uses to pick
		/// its target.
		/// </summary>
		public void ShowSupportShip()
		{
			NonPersistentSingleton<ModuleUIHandler>.Instance.ship = m_supportShips[m_currentShownSlot];
			NonPersistentSingleton<BuildCamera>.Instance.ship = m_supportShips[m_currentShownSlot];
			m_supportToMainButton.gameObject.SetActive(true);
			m_mainToSupportButton.gameObject.SetActive(false);
			m_ships[m_currentShownSlot].isMainPlayer = false;
			m_supportShips[m_currentShownSlot].isMainPlayer = true;
			m_supportShips[m_currentShownSlot].SetUIPowerPercentage();
			m_supportShips[m_currentShownSlot].isBeingBuilt = true;
			// z is set to 0 so the edited hull is not pushed back by the per-slot depth offset.
			Vector3 shipPos = m_shipPositions[m_currentShownSlot];
			shipPos.z = 0;
			HOTween.To(m_ships[m_currentShownSlot].transform, 1f, "position", shipPos - new Vector3(40f, 0, 0));
			HOTween.To(m_supportShips[m_currentShownSlot].transform, 1f, "position", shipPos);
            NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
		}

		/// <summary>
		/// Reverse of ShowSupportShip: the main hull returns to the anchor and the support moves 40
		/// units right; it needs a support entry for the shown slot.
		/// </summary>
		public void ShowMainShip()
		{
			NonPersistentSingleton<ModuleUIHandler>.Instance.ship = m_ships[m_currentShownSlot];
			NonPersistentSingleton<BuildCamera>.Instance.ship = m_ships[m_currentShownSlot];
			m_supportToMainButton.gameObject.SetActive(false);
			m_mainToSupportButton.gameObject.SetActive(true);
			m_ships[m_currentShownSlot].isMainPlayer = true;
			m_supportShips[m_currentShownSlot].isMainPlayer = false;
			m_ships[m_currentShownSlot].SetUIPowerPercentage();
			m_ships[m_currentShownSlot].isBeingBuilt = true;
			Vector3 shipPos = m_shipPositions[m_currentShownSlot];
			shipPos.z = 0;
			HOTween.To(m_ships[m_currentShownSlot].transform, 1f, "position", shipPos);
			HOTween.To(m_supportShips[m_currentShownSlot].transform, 1f, "position", shipPos + new Vector3(40f, 0, 0));
            NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
		}
		/// <summary>
		/// Checks the next slot's price, which depends on how many slots are open, against hard
		/// currency and then sends the unlock request with a load popup shown.
		/// </summary>
		public void BuyShipyardSlot()
		{
			int slotCost = BehaviourSingleton<Settings>.Instance.GetNextSlotCost(BehaviourSingleton<Shipyard>.Instance.slotsOpen);
			if(PlayerData.hardCurrency >= slotCost)
			{
                BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_BuySlot);
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("SlotUnlock", slotCost, 0, null);
				BehaviourSingleton<ServerManager>.Instance.BuySlot();
				PopupManager.Instance.ShowLoadPopup();
			}
			else
			{
				PopupManager.Instance.ShowNotEnoughHard();
			}
		}
        
		/// <summary>
		/// Picks uniformly among the names of the non-null entries; with none it returns the
		/// literal "Error".
		/// </summary>
		public string GetRandomShipName()
		{
			List<string> list = new List<string>();
			foreach(Ship ship in m_ships)
			{
				if(ship != null)
				{
					list.Add(ship.GetName());
				}
			}
			if(list.Count == 0)
			{
				return "Error";
			}
			return list[Random.Range(0, list.Count)];
		}
		/// <summary>
		/// Returns the entry directly, which is null for empty or locked slots and throws for an
		/// index out of range.
		/// </summary>
		public Ship GetShip(int slot)
		{
			return m_ships[slot];
		}

        public Ship GetSupport(int slot)
        {
            if(m_supportShips.ContainsKey(slot))
            {
                return m_supportShips[slot];
            }
            return null;
        }

        /// <summary>
        /// Falls back to this component's transform when no ships are listed.
        /// </summary>
        internal Transform GetShipModuleSlotTransform(int x, int y)
        {
            if(m_ships.Count > 0)
            {
                return m_ships[m_currentShownSlot].GetCellTransformAt(x, y);
            }
            return transform;
        }

        internal void HighlightModuleSlots(ShipBuilding.Modules.Module m)
        {
            if(m_ships.Count > 0)
            {
                m_ships[m_currentShownSlot].HighlightCells(m);
            }
        }

        /// <summary>
        /// Strips all modules from the main ship and any support, saves the emptied data back into
        /// the slot, and marks the cleared state as the one CancelChanges returns to.
        /// </summary>
        internal void ClearShip(int slot)
        {
            m_ships[slot].ClearAllModules();
            BehaviourSingleton<Shipyard>.Instance.SetSlotMain(m_ships[slot].GetShipSaveData(), slot);
            if(m_supportShips.ContainsKey(slot) && m_supportShips[slot] != null)
            {
                m_supportShips[slot].ClearAllModules();
                BehaviourSingleton<Shipyard>.Instance.SetSlotSupport(m_supportShips[slot].GetShipSaveData(), slot);
            }
            // Setting the cleared layout as the original means a later cancel does not restore the
            // removed modules.
            m_ships[slot].SetCurrentAsOriginal();
            ShowSlot(slot);
        }

        /// <summary>
        /// Flips main and support grids separately, so their visibility can differ.
        /// </summary>
        internal void ToggleShipGrid()
        {
            Ship ship = m_ships[m_currentShownSlot];
            if(ship != null)
            {
                if(ship.isGridVisible)
                {
                    ship.HideGrid(false);
                }
                else
                {
                    ship.ShowGrid(false);
                }
            }
            if(m_supportShips.ContainsKey(m_currentShownSlot))
            {
                Ship support = m_supportShips[m_currentShownSlot];
                if(support.isGridVisible)
                {
                    support.HideGrid(false);
                }
                else
                {
                    support.ShowGrid(false);
                }
            }
        }

        /// <summary>
        /// In buy and mods screens a click toggles the grid; elsewhere it edits an existing ship
        /// or, on an empty slot, starts the purchase flow through SellShip.
        /// </summary>
        public void ShipClicked()
        {
            if(m_state == States.Buy || m_state == States.Mods)
            {
                ToggleShipGrid();
            }
            else if(m_ships[m_currentShownSlot] != null)
            {
                EditShip();
            }
            else
            {
                SellShip();
            }
        }

        /// <summary>
        /// Falls back to the empty-slot zoom when the shown index is -1, as after UpdateShips, or
        /// past the list.
        /// </summary>
        internal float GetCameraSize()
        {
            if(m_currentShownSlot < m_cameraSizes.Count && m_currentShownSlot >= 0)
            {
                return m_cameraSizes[m_currentShownSlot];
            }
            return NonPersistentSingleton<BuildCamera>.Instance.emptySlotZoomOutOrthosize;
        }

        /// <summary>
        /// Falls back to the camera's current position when the index has no recorded anchor.
        /// </summary>
        internal Vector3 GetCameraPosition()
        {
            if(m_currentShownSlot < m_cameraPositions.Count && m_currentShownSlot >= 0)
            {
                return m_cameraPositions[m_currentShownSlot];
            }
            return NonPersistentSingleton<BuildCamera>.Instance.transform.position;
        }

		/// <summary>
		/// Shows the first entry whose raw name matches the blueprint name, or slot 0 when none
		/// does.
		/// </summary>
		internal void ShowSlotWithShip(string shipBpName)
		{
			DebugWrapper.Log("newShip "+ shipBpName);
			for(var x = 0; x < m_ships.Count; x++)
			{
				if(m_ships[x] != null && m_ships[x].GetRawName().Equals(shipBpName))
				{
					ShowSlot(x);
					return;
				}
			}
			ShowSlot(0);
		}

		/// <summary>
		/// Returns null when the shown index is past the end of the list.
		/// </summary>
		public Ship GetCurrentShip()
		{
			if(m_ships.Count > m_currentShownSlot)
			{
				return m_ships[m_currentShownSlot];
			}
			return null;
		}

        internal void DisableSlotArrows()
        {
            m_yardLeftButton.interactable = false;
            m_yardRightButton.interactable = false;
            m_buyLeftButton.interactable = false;
            m_buyRightButton.interactable = false;
        }


		/// <summary>
		/// The doors close first and GoBackToYard runs as their callback.
		/// </summary>
		public void GoBackToYardButton()
		{
			BehaviourSingleton<Doors>.Instance.CloseWithCallback(GoBackToYard);
		}

		/// <summary>
		/// Rebuilds the yard and reopens the remembered slot; ShowYardUI runs before UpdateShips,
		/// and ShowSlot runs after it, because UpdateShips resets the shown index to -1.
		/// </summary>
		public void GoBackToYard()
		{
			if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.Mods0)
			{
				m_shipNotificationSprite.SetActive(BehaviourSingleton<Achievements>.Instance.HasNewShip());
			}

			ShowYardUI();
            DebugWrapper.Log("update ships");
            // Reloads every slot from the Shipyard so that changes made elsewhere show up.
            UpdateShips();
            DebugWrapper.Log("ships updated");

            ShowSlot(m_lastSlot);
            DebugWrapper.Log("slot shown");
			if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.BuyOwn)
			{
				m_techNotificiationSprite.SetActive(BehaviourSingleton<Data.ModuleDatabase>.Instance.HasNewTechAvailable());
			}
            DebugWrapper.Log("yard finished");
        }

		public void HideTechNotification()
		{
			m_techNotificiationSprite.SetActive(false);
		}

		/// <summary>
		/// Destroys the GameObjects of all main and support ships without clearing the lists.
		/// </summary>
		public void DestroyShips()
		{
			foreach(Ship ship in m_ships)
            {
                if (ship != null)
                {
                    Destroy(ship.gameObject);
                }
			}

			foreach(KeyValuePair<int, Ship> pair in m_supportShips)
			{
				if(pair.Value != null)
				{
					Destroy(pair.Value.gameObject);
				}
			}
		}

        /// <summary>
        /// Also true when the build panel or its GameObject is null.
        /// </summary>
        public bool isBuildDeactive()
        {
            return m_buildUI == null || m_buildUI.gameObject == null || !m_buildUI.gameObject.activeSelf;
        }
		/// <summary>
		/// Runs the one-time return-to-yard and post-battle popups, updates the repair countdown
		/// and price each frame, sets the battle, sell and undo buttons, and handles Escape for the
		/// current screen.
		/// </summary>
		private void Update()
		{
			// The sequence runs only on the frame where the counter first reaches 1.
			m_frameLateHack ++;
			if(m_frameLateHack == 1)
			{
                DebugWrapper.Log("go back to yard from frame hack");

                GoBackToYard();
                BattleManager battle = BehaviourSingleton<BattleManager>.Instance;
                // The sell popup takes the ship's localized name and blueprint from the slot that
                // the battle manager reports.
                if(battle.canSellLastShip)
                {
                    SellShipAfterBattlePopup sellPopup = Instantiate<SellShipAfterBattlePopup>(m_sellShipPopupPrefab);
                    sellPopup.SetValues(battle.lastShipSellHardReward, Localizer.Instance.Convert(m_ships[battle.canSellSlot].GetName()), m_ships[battle.canSellSlot].blueprintId);
                    PopupManager.Instance.ShowCustomPopup(sellPopup, false);
                }
                if(battle.shipEmptied)
                {
                    PopupManager.Instance.ShowShipEmptiedPopup(battle.shipEmptyHard, battle.shipEmptySlot);
                }

                DebugWrapper.Log("yard frame done");
                
                // A non-negative result means a slot should reopen in the build screen, with the
                // battle manager's original data forced onto its main and support ships.
                int tryToOpenSlot = BehaviourSingleton<Doors>.Instance.TryToOpenSlot();
				if(tryToOpenSlot >= 0)
				{
					ShowSlot(tryToOpenSlot);
					EditShip();
					m_ships[m_currentShownSlot].SetVisibleInstant();
					// Forcing the original data after EditShip makes cancelling return to the
					// layout the battle manager holds.
					m_ships[m_currentShownSlot].ForceOriginalData(BehaviourSingleton<BattleManager>.Instance.originalData);
					if(m_supportShips.ContainsKey(m_currentShownSlot))
					{
						m_supportShips[m_currentShownSlot].SetVisibleInstant();
						m_supportShips[m_currentShownSlot].ForceOriginalData(BehaviourSingleton<BattleManager>.Instance.originalSupportData);
					}
				}
			}

			m_oldMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			
			// While the shown slot's repair is running, battle is blocked, the sell button is
			// enabled, and the timer and repair price are refreshed every frame.
			if(Time.realtimeSinceStartup < m_repairEndTime)
			{
				m_sellButton.interactable = true;
				m_repairContainer.SetActive(true);
				m_battleButton.interactable = false;
				float timeToWait = m_repairEndTime - Time.realtimeSinceStartup;
				// 3725 seconds left gives sec 5, min 2 and hour 1, shown as 01:02:05 after zero
				// padding to two digits.
				int sec = Mathf.FloorToInt(timeToWait % 60);
				int min = Mathf.FloorToInt((timeToWait / 60) % 60);
				int hour = Mathf.FloorToInt((timeToWait / 60) / 60 % 60);
				m_repairTimer.text = StringUtil.WrapZeroFront(hour.ToString(), 2) + ":" + StringUtil.WrapZeroFront(min.ToString(), 2) + ":" + StringUtil.WrapZeroFront(sec.ToString(), 2);
				Data.Blueprint currentBeingRepaired = BehaviourSingleton<Data.BlueprintDatabase>.Instance.GetBlueprint(m_ships[m_currentShownSlot].blueprintId);
				// repairTime is scaled by 60 to match the seconds in timeToWait; with repairTime
				// 10 and 150 seconds left, 25 percent remains, and a repairCost of 20 becomes
				// ceil(5) = 5.
				float timeLeftPercentage = timeToWait / (currentBeingRepaired.repairTime * 60)  ;
                
				int repairCost = Mathf.CeilToInt(currentBeingRepaired.repairCost * timeLeftPercentage);
                m_repairCostText.text = repairCost.ToString();
            }
			else
			{
				FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
				m_battleButton.interactable = m_canGoToCombat && data.isBattleButtonInteractable;
				m_repairContainer.SetActive(false);
				// Selling is never enabled on the last entry, the unlock position.
				m_sellButton.interactable = data.isBuyButtonInteractable && m_currentShownSlot < m_ships.Count - 1;
				if (m_ships[m_currentShownSlot] != null)
				{
					int durability = BehaviourSingleton<Shipyard>.Instance.GetDurability(m_currentShownSlot);
					// A stored durability of 0 is shown as a full bar using the ship's maximum.
					if(durability == 0)
					{
						NonPersistentSingleton<DurabilityBar>.Instance.SetSegments(m_ships[m_currentShownSlot].durability, m_ships[m_currentShownSlot].durability);
					}
				}
			}

			// Undo is only enabled from the EditOwn flow state onward, and only while the build
			// panel is active.
			if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.EditOwn)
			{
				if(m_buildUI.gameObject.activeSelf)
				{
					m_undoButton.interactable = NonPersistentSingleton<ModuleUIHandler>.Instance.ship.HasUndos();
				}
			}
			else
			{
				m_undoButton.interactable = false;
			}

        	// Escape is ignored while a load popup is up.
        	if(Input.GetKeyDown(KeyCode.Escape) && !PopupManager.Instance.IsLoading())
			{
				// Yard opens a quit confirmation at most once, build undoes the last change, buy
				// closes popups and returns to the yard, and mods does nothing.
				if(m_state == States.Yard && m_quitPopups == 0)
				{
					m_quitPopups ++;
					PopupManager.Instance.ShowYesNoPopup(Localizer.Instance.Convert(locales.gameQuitId), Localizer.Instance.Convert(locales.gameQuitReallyId), Localizer.Instance.Convert(locales.gameQuitYesId), Localizer.Instance.Convert(locales.gameQuitNoId), null, null, false);
				}
				else if(m_state == States.Build)
				{
					Undo();
				}
				else if(m_state == States.Buy)
				{
					PopupManager.Instance.CloseAllClosable();
					GoBackToYard();
				}
			}
		}
       
		/// <summary>
		/// Balances the counter increased when the quit popup opened, so Escape can open it again.
		/// </summary>
		public void CloseQuitPopup()
        {
            m_quitPopups --;
        }

        /// <summary>
        /// Destroys all ship, support, bubble, placeholder and lock objects, then refills m_ships
        /// from the saved slots or, when isBuyingNew is set, from buyList; it then lays out,
        /// positions bubbles, initialises the category list and opens the doors.
        /// </summary>
        public void UpdateShips(bool isBuyingNew = false, List<Data.Blueprint> buyList = null)
		{
			if(m_unlockSlotLock != null)
			{
				Destroy(m_unlockSlotLock.gameObject);
			}
            m_shipPositions.Clear();
            // -1 marks that nothing is shown until the caller's ShowSlot, and GetCameraSize and
            // GetCameraPosition fall back on it.
            m_currentShownSlot = -1;
            foreach(KeyValuePair<int, GameObject> item in m_emptySlotGraphics)
            {
                Destroy(item.Value);
            }
            m_emptySlotGraphics.Clear();
			while(m_pageBubbles.Count > 0)
			{
				Destroy(m_pageBubbles[0].gameObject);
				m_pageBubbles.RemoveAt(0);
			}
            while(m_ships.Count > 0)
            {
                if(m_ships[0] != null)
                {
                    Destroy(m_ships[0].gameObject);
                }
                m_ships.RemoveAt(0);
            }
			foreach(KeyValuePair<int, Ship> pair in m_supportShips)
			{
				if(pair.Value != null)
				{
					Destroy(pair.Value.gameObject);
				}
			}
            m_supportShips.Clear();

            // Yard mode: one entry per open slot, either a loaded ship or null with a placeholder,
            // plus one bubble each.
            if(!isBuyingNew)
            {
                Shipyard shipyard = BehaviourSingleton<Shipyard>.Instance;
                int slotsOpen = shipyard.slotsOpen;
                for(int i = 0; i < slotsOpen; i ++)
                {
                    Ship ship = Instantiate<Ship>(m_shipPrefab);
                    string data = shipyard.GetMainShipData(i);
                    if(!string.IsNullOrEmpty(data))
                    {
                        ship.mods = shipyard.GetMods(i);
                        ship.LoadData(data);

						string supportData = shipyard.GetSupportShipData(i);

						// A support ship is created only when the main ship declares one and the
						// slot has saved support data.
						if(ship.hasSupport && !string.IsNullOrEmpty(supportData))
						{
							Ship supportShip = Instantiate<Ship>(m_shipPrefab);
							supportShip.mods = 0;
							supportShip.LoadData(supportData);
							m_supportShips.Add(i, supportShip);
						}
                        m_ships.Add(ship);
                    }
                    else
                    {
						// The unused instance is deactivated and destroyed, and a null entry keeps
						// the list index equal to the slot index.
						ship.gameObject.SetActive(false);
						Destroy(ship.gameObject);
						GameObject emptySlot = Instantiate<GameObject>(m_emptySlotPrefab);
						emptySlot.transform.SetParent(transform);
						m_emptySlotGraphics.Add(i, emptySlot);
						m_ships.Add(null);
                    }
					CreatePageBubble();
                }
				m_unlockSlotButton.gameObject.SetActive(false);
				// With fewer than 10 entries, a trailing null represents the purchasable next slot
				// and carries the lock marker.
				if(m_ships.Count < 10)
				{
					m_unlockSlotLock = GameObject.Instantiate<GameObject>(m_unlockSlotLockPrefab);
					m_ships.Add(null);
					CreatePageBubble();
				}
			}
			else
			{
				// blueprintList refers to the caller's list, so the removal, sorting and
				// truncation below change buyList itself.
				List<Data.Blueprint> blueprintList = buyList;
				// Negative required levels drop the blueprint from the buy list.
				blueprintList.RemoveAll(x => x.requiredLevel < 0);
				blueprintList.Sort(BlueprintLevelSort);
				int selectedIndex = 0;

                Shipyard shipyard = BehaviourSingleton<Shipyard>.Instance;
                int slotsOpen = shipyard.slotsOpen;

				List<Data.Blueprint> slotBlueprints = new List<Data.Blueprint>();
                for(int i = 0; i < slotsOpen; i ++)
                {
                    string data = shipyard.GetMainShipData(i);
                    if(!string.IsNullOrEmpty(data))
                    {
                        Dictionary<string, object> json = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
						slotBlueprints.Add(Data.BlueprintDatabase.Instance.GetBlueprint((string)json["blueprint"]));
                    }
                    else
                    {
                        slotBlueprints.Add(null);
                    }
                }

				// selectedIndex chooses the starting blueprint: index 1 during the Buy2 flow, else
				// the first blueprint at the target slot's current level, else the first at the
				// highest level the player owns.
				if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Buy2)
				{
					selectedIndex = 1;
				}
				else if(slotBlueprints.Count > 0 && slotBlueprints[m_buyIntoSlot] != null)
				{
					// Matches by required level rather than blueprint id, so the first blueprint
					// of the same tier is picked.
					for(int i = 0; i < blueprintList.Count; i ++)
					{
						if(blueprintList[i].requiredLevel == slotBlueprints[m_buyIntoSlot].requiredLevel)
						{
							selectedIndex = i;
							break;
						}
					}
				}
				else
				{
					// If no owned ship has a level above 0, selectedIndex stays 0.
					int currentHighestLevel = 0;
					for(var i = 0; i < slotBlueprints.Count; i ++)
					{
						if(slotBlueprints[i] != null && slotBlueprints[i].requiredLevel > currentHighestLevel)
						{
							currentHighestLevel = slotBlueprints[i].requiredLevel;
						}
					}
					if(currentHighestLevel > 0)
					{
						for(int i = 0; i < blueprintList.Count; i ++)
						{
							if(blueprintList[i].requiredLevel == currentHighestLevel)
							{
								selectedIndex = i;
								break;
							}
						}
					}
				}
				// Keeps every blueprint up to and including the first tier above the player's
				// level. With levels 1, 1, 2, 3, 3, 4 and player level 2, the first higher entry
				// is index 3, and the loop extends to 5, keeping 1, 1, 2, 3, 3.
				int highestLevelToShow = 2;
				bool found = false;
				for(var l = 0; l < blueprintList.Count; l ++)
				{
					if(blueprintList[l].requiredLevel > PlayerData.playerLevel)
					{
						
						int levelFound = blueprintList[l].requiredLevel;
						found = true;
						highestLevelToShow = l + 1;
						while(highestLevelToShow - 1 < blueprintList.Count - 1 && blueprintList[highestLevelToShow].requiredLevel == levelFound)
						{
							highestLevelToShow++;
						}
						break;
					}
				}
				// When no blueprint is above the player's level, the whole list is kept.
				if(!found)
				{
					highestLevelToShow = blueprintList.Count;
				}
				if(highestLevelToShow < blueprintList.Count)
				{
					DebugWrapper.Log("pl " + PlayerData.playerLevel+" index "+highestLevelToShow+" count "+blueprintList.Count);
					blueprintList.RemoveRange(highestLevelToShow, blueprintList.Count - highestLevelToShow);

				}
                // Each remaining blueprint becomes a ship at the same index, with its graphics
                // loaded immediately and its support keyed by that index.
                for(int i = 0; i < blueprintList.Count; i ++)
                {
                    Data.Blueprint blueprint = blueprintList[i];
                    Ship ship = Instantiate<Ship>(m_shipPrefab);
                    ship.LoadBlueprint(blueprint);
					ship.LoadGraphics();
                    m_ships.Add(ship);

                    if(blueprint.supportShip != null)
                    {
                        Ship supportShip = Instantiate<Ship>(m_shipPrefab);
                        supportShip.LoadBlueprint(blueprint.supportShip);
						supportShip.LoadGraphics();
                        m_supportShips.Add(i, supportShip);
                    }
					CreatePageBubble();
                }
				// Stores the chosen start index, clamped to at least 0.
				m_newestSlot = selectedIndex;
				m_newestSlot = m_newestSlot > 0 ? m_newestSlot : 0;
            }

            // Slot graphics are cleared in both modes, and the yard-specific set is added only
            // when not buying.
            RemoveSlotGraphics();

            if(!isBuyingNew)
            {
                AddSlotGraphics();
            }

			// A duration of 0 places everything at once, and the camera lists are rebuilt for the
			// new entries before the doors open.
			PositionShips(0);
			SetBubblePositions();
			NonPersistentSingleton<ShipPurchaseCategorySelector>.Instance.InitList();
            DebugWrapper.Log("before door open");
            BehaviourSingleton<Doors>.Instance.Open();
            DebugWrapper.Log("after door open");
        }

        private void RemoveSlotGraphics()
        {
            while(m_slotGraphics.Count > 0)
            {
                Destroy(m_slotGraphics[0]);
                m_slotGraphics.RemoveAt(0);
            }
        }

        private void AddSlotGraphics()
        {
        }

        /// <summary>
        /// The back-to-main button is active only while the support ship is being edited, so it
        /// decides which hull undoes.
        /// </summary>
        public void Undo()
        {
            if(m_supportToMainButton.gameObject.activeSelf)
            {
				m_supportShips[m_currentShownSlot].Undo();
            }
            else
            {
				m_ships[m_currentShownSlot].Undo();
            }
        }

		/// <summary>
		/// Clears practice so that a successful save returns to the yard instead of starting a
		/// battle.
		/// </summary>
		public void AcceptModificationButton()
		{
			m_isPractice = false;
			NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
			AcceptModifications();
		}
		/// <summary>
		/// Validates the shown ship; faults are listed in the build helper and abort. A valid ship
		/// is saved and uploaded if anything changed, and the method then goes to the yard or, when
		/// m_isPractice is set, to a practice battle.
		/// </summary>
		public void AcceptModifications()
		{
            List<Ship.BuildFaults> buildFaults = m_ships[m_currentShownSlot].GetBattleFaults();
            // A slot without a support counts as filled, as in ShowSlot.
            bool supportFilled = !m_supportShips.ContainsKey(m_currentShownSlot) || m_supportShips[m_currentShownSlot].isValid;
			// Each fault adds one formatted line, empty cells are highlighted, and a missing
			// support triggers the support button animation.
			if(buildFaults.Count > 0 || !supportFilled)
			{
                StringBuilder errorBuilder = new StringBuilder();
                if(buildFaults.Contains(Ship.BuildFaults.NoGuns))
				{
                    errorBuilder.Append(string.Format(modificationsErrorStringFormat, Localizer.Instance.Convert(locales.buildErrorNoGunsId)));
				}
				if(buildFaults.Contains(Ship.BuildFaults.NoPower))
				{
                    errorBuilder.Append(string.Format(modificationsErrorStringFormat, Localizer.Instance.Convert(locales.buildErrorNoPowerId)));
				}
				if(buildFaults.Contains(Ship.BuildFaults.NoEngine))
				{
                    errorBuilder.Append(string.Format(modificationsErrorStringFormat, Localizer.Instance.Convert(locales.buildErrorNoEnginesId)));
				}
				if(buildFaults.Contains(Ship.BuildFaults.NotFull))
				{
                    errorBuilder.Append(string.Format(modificationsErrorStringFormat, Localizer.Instance.Convert(locales.buildErrorEmptySlotsId)));
					m_ships[m_currentShownSlot].HighlightEmptyCells();
				}
				if(!supportFilled)
				{
                    errorBuilder.Append(string.Format(modificationsErrorStringFormat, Localizer.Instance.Convert(locales.buildErrirSupportNotFilledId)));
					m_supportButtonAnimator.SetTrigger("DoHighlight");
				}
				NonPersistentSingleton<BuildHelper>.Instance.Show(errorBuilder.ToString());
				m_isPractice = false;
				return;
			}
			// Camera browsing is turned back on only once validation has passed.
			NonPersistentSingleton<BuildCameraController>.Instance.Enable();
			
			FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
			
			if(data.OnShipBuilt != null)
			{
				data.OnShipBuilt();
			}
			Ship ship = m_ships[m_currentShownSlot];
            ship.HideGrid(false);
			// SetSlotMain's result is true when the data was stored as changed, and a changed
			// support also makes the upload happen.
			bool savedMain = BehaviourSingleton<Shipyard>.Instance.SetSlotMain(ship.GetShipSaveData(), m_currentShownSlot);
            if(m_supportShips.ContainsKey(m_currentShownSlot))
            {
				string jsonSupport = m_supportShips[m_currentShownSlot].GetShipSaveData();
				bool savedSupport = BehaviourSingleton<Shipyard>.Instance.SetSlotSupport(jsonSupport, m_currentShownSlot);
				if(savedSupport)
				{
					savedMain = true;
				}
			}

            // Only changed data is uploaded, and the upload handler then goes to battle or the
            // yard; without changes the code goes there directly.
            if(savedMain)
            {
                if (m_supportShips.ContainsKey(m_currentShownSlot))
                {
                    m_supportShips[m_currentShownSlot].SetCurrentAsOriginal();
                }
                ship.SetCurrentAsOriginal();
                EventManager.Attach<ServerManager.ShipUploadCompleteEvent>(OnShipUploadComplete);
                BehaviourSingleton<Shipyard>.Instance.SaveSlotOnServer(m_currentShownSlot, ship.IsBattleReady() == Ship.BuildFaults.Valid);
                PopupManager.Instance.ShowLoadPopup();
			}
			else if(m_isPractice)
			{
				// Nothing needed saving, so the practice battle starts without waiting for an
				// upload.
				BehaviourSingleton<BattleManager>.Instance.GoToBattle(m_currentShownSlot, true);
			}
			else
			{
				ShowYardUI();
				ShowSlot(m_lastSlot);
			}

			// Module-count analytics are sent for each valid accept, saved or not, and each one
			// increments the slot's iteration count.
			if(ship.isValid)
			{
				Dictionary<ModuleCategories, int> counts = ship.GetModuleCounts();
				Dictionary<string, string> toSend = new Dictionary<string, string>();
				foreach(KeyValuePair<ModuleCategories, int> pair in counts)
				{
					toSend.Add(pair.Key.ToString(), pair.Value.ToString());
				}
				toSend.Add("ModuleCount", ship.moduleCount.ToString());
				toSend.Add("BlueprintId", ship.blueprintId);
                toSend.Add("ShipSize", ship.GetBlueprintSize().ToString());
                toSend.Add("ShipLevel", ship.requiredLevel.ToString());
				int iterationCount = BehaviourSingleton<Shipyard>.Instance.AddIterationCount(m_currentShownSlot);
                toSend.Add("IterationCount", iterationCount.ToString());
                BehaviourSingleton<AnalyticsManager>.Instance.TrackShipModify(toSend);
            }
		}

		/// <summary>
		/// Runs once per upload: it detaches, hides the load popup and continues to the practice
		/// battle or back to the remembered yard slot.
		/// </summary>
		private void OnShipUploadComplete(ServerManager.ShipUploadCompleteEvent e)
		{
			EventManager.Detach<ServerManager.ShipUploadCompleteEvent>(OnShipUploadComplete);
			PopupManager.Instance.HideLoadPopup();
			if(m_isPractice)
			{
				BehaviourSingleton<BattleManager>.Instance.GoToBattle(m_currentShownSlot, true);
			}
			else
			{
				ShowYardUI();
				ShowSlot(m_lastSlot);
			}
		}

		/// <summary>
		/// Returns to the yard, discards the edits on both hulls and reshows the remembered slot.
		/// </summary>
		public void CancelModifications()
		{
			NonPersistentSingleton<BuildCameraController>.Instance.Enable();
			NonPersistentSingleton<BuildCamera>.Instance.ZoomOutToShip();
			// ShowYardUI runs before CancelChanges, so the layout is computed from the edited
			// ship's sizes.
			ShowYardUI();

			Ship ship = m_ships[m_currentShownSlot];

			ship.HideGrid(false);
			ship.CancelChanges();
			if(m_supportShips.ContainsKey(m_currentShownSlot))
			{
				m_supportShips[m_currentShownSlot].CancelChanges();
			}
			ShowSlot(m_lastSlot);
		}

		/// <summary>
		/// Starts a ranked battle straight from the shown slot without saving.
		/// </summary>
		public void BattleShip()
		{
			m_isPractice = false;
			BehaviourSingleton<BattleManager>.Instance.GoToBattle(m_currentShownSlot, false);
		}
		/// <summary>
		/// Practice goes through AcceptModifications, so edits are validated and saved before the
		/// battle starts.
		/// </summary>
		public void BattleShipPractice()
		{
			m_isPractice = true;
			AcceptModifications();
		}
    }
#pragma warning restore 649
}

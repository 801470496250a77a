/*
 * Turns mouse input in the ship editor into module drags and placements. Update runs every frame
 * in this order: it updates the hold-progress circle, clears the timers when the button is up,
 * then either advances an active drag or records a fresh press, and finally runs
 * HandleDelayedMouse. HandleDelayedMouse starts drags from long presses and places the last used
 * prefab on a quick tap. ButtonDrag starts a drag from a module button instead. m_ship must be
 * assigned through the ship property before any of this reaches the ship.
 */
using UnityEngine;
using ShipBuilding.Modules;
using System;
using UnityEngine.UI;
using System.Linq;
namespace UI {
public class ModuleUIHandler : NonPersistentSingleton<ModuleUIHandler> {
    Ship m_ship;

    /// <summary>
    /// Time the press has been held; the hold timer only starts counting once this passes 0.2
    /// seconds.
    /// </summary>
    [SerializeField]
    float m_mouseHoldDownPreTimer;
    [SerializeField]
    float m_mouseHoldDownTime = 0.5f;

    Module m_dragModule;
    Module m_lastModulePrefab;

    bool m_isDraggingModule;
    bool m_tap = true;
    Vector3 m_mouseDownPosition;
    float m_mouseDownTimer;

    bool m_isPanning;
    bool m_wasDraggingModule;

    

    [SerializeField]
    Image m_holdCircleImage;

    [SerializeField]
    RectTransform m_holdCircleTransform;
    
    /// <summary>
    /// While above zero it overrides the circle's fill; it is reset to zero whenever the button is
    /// up.
    /// </summary>
    public float buttonDownAmount;

    public Module lastModulePrefab {
        get {
            return m_lastModulePrefab;
        }
    }

	/// <summary>
	/// Returns the first hit, in the order GetRayIntersectionAll gives them, whose object has a
	/// ShipCell.
	/// </summary>
	ShipCell RaycastCell(Ray ray) {
        RaycastHit2D[] hit = Physics2D.GetRayIntersectionAll(ray);
        foreach(var v in hit) {
            if(v.collider != null && v.collider.gameObject.GetComponent<ShipCell>() != null) {
                return v.collider.gameObject.GetComponent<ShipCell>();
            }
        }
        return null;
    }

    void Update() {
        HandleCircle();
        if(!Input.GetMouseButton(0)) {
            buttonDownAmount = 0;
            m_mouseDownTimer = 0;
            m_mouseHoldDownPreTimer = 0;
        }
        if(m_isDraggingModule) {
            if(m_dragModule != null) {
                m_dragModule.OnModuleDragged();
            }
            if(Input.GetMouseButtonUp(0)) {
                HandleMouseUp();
            } else {
                HandleDragging();
            }
        } else {
            if(Input.GetMouseButtonDown(0)) {
                HandleMouseDown();
            }
        }
        // Runs after HandleMouseUp, so the m_wasDraggingModule flag set by a drop this frame stops
        // the tap branch from placing another module straight away.
        HandleDelayedMouse();
    }

    /// <summary>
    /// Places the circle at the cursor through viewport anchors. The fill is timer divided by hold
    /// time: 0.25 of 0.5 gives a half circle. It stays hidden while dragging, panning, with no
    /// ship, a hidden grid, the button up, or when the flow forbids dragging modules out.
    /// </summary>
    void HandleCircle() {
        Vector3 worldP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 viewP = Camera.main.WorldToViewportPoint(worldP);
        m_holdCircleTransform.anchorMin = viewP;
        m_holdCircleTransform.anchorMax = viewP;
        if(m_isDraggingModule || m_isPanning) {
            m_holdCircleImage.fillAmount = 0;
        } else if(m_ship == null || !m_ship.isGridVisible || !Input.GetMouseButton(0)) {
            m_holdCircleImage.fillAmount = 0;
        } else {
            float fill = m_mouseDownTimer / m_mouseHoldDownTime;
            if(buttonDownAmount > 0) {
                fill = buttonDownAmount;
            }
            m_holdCircleImage.fillAmount = fill;
        }

        var flow = BehaviourSingleton<FirstTimeFlow>.Instance.data;
        if(!flow.canDragModulesOut) {
            m_holdCircleImage.fillAmount = 0;
        }
    }

    void HandleDelayedMouse() {
        if(Input.GetMouseButton(0) && !m_isDraggingModule) {
            // Distance is measured from the press point, so once the pointer moves more than 5
            // pixels the timers reset every frame. Panning stays set until the next press.
            if((Input.mousePosition - m_mouseDownPosition).magnitude > 5) {
                m_mouseHoldDownPreTimer = 0;
                m_mouseDownTimer = 0;
                m_isPanning = true;
            }
            m_mouseHoldDownPreTimer += Time.deltaTime;
            // Wait for draw to kick in
            if(m_mouseHoldDownPreTimer > 0.2f) {
                m_mouseDownTimer += Time.deltaTime;
            }
            ShipCell cell = GetCellFromMouse();
            // Holding over anything that is not a ship cell keeps both timers at zero.
            if(cell == null) {
                m_mouseDownTimer = 0;
                m_mouseHoldDownPreTimer = 0;
            }
            if(m_mouseDownTimer > m_mouseHoldDownTime) {
                // Returning here also skips clearing m_wasDraggingModule at the end of this
                // method.
                if(MouseOverFix.Instance.isOver) {
                    return;
                }
                var flow = BehaviourSingleton<FirstTimeFlow>.Instance.data;
                if(cell && flow.canDragModulesOut) {
                    Module module = cell.GetModule();
                    // Holding on a placed module pushes an undo state, removes it from the ship
                    // and drags that same object. Holding on an empty cell with flags instead
                    // spawns a copy of the last used prefab.
                    if(module != null) {
                        m_dragModule = module;
                        m_isDraggingModule = true;
                        m_ship.AddCurrentToUndo();
                        m_ship.ClearModule(module);
                        m_ship.HighlightCells(m_dragModule);
                        BuildCamera.Instance.OnModuleDragStart(true);
                        Audio.UIAudio.Instance.PlayModuleDragSound();
                    } else {
                        if(m_lastModulePrefab && cell.GetModuleFlags() > 0) {
                            m_dragModule = Instantiate(m_lastModulePrefab);
                            m_dragModule.SetKey(m_lastModulePrefab.name);
                            m_isDraggingModule = true;
                            m_ship.HighlightCells(m_dragModule);
                            BuildCamera.Instance.OnModuleDragStart(true);
                        }

                    }
                }
            }
        } else if(Input.GetMouseButtonUp(0) && !m_isPanning && !m_wasDraggingModule) {
            ShipCell cell = GetCellFromMouse();
            if(cell != null && m_lastModulePrefab && cell.GetModuleFlags() > 0) {
                m_dragModule = Instantiate(m_lastModulePrefab);
                m_dragModule.SetKey(m_lastModulePrefab.name);
                m_isDraggingModule = true;
                BuildCamera.Instance.OnModuleDragStart(true);
                HandleMouseUp();
            }
        }
        // Cleared every frame, so the guard against placing after a drop lasts exactly one frame.
        m_wasDraggingModule = false;
    }

    ShipCell GetCellFromMouse() {
        Vector3 worldP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // A zero direction makes this a point test at the cursor rather than a cast along a line.
        RaycastHit2D[] raycheck = Physics2D.RaycastAll(worldP, Vector2.zero);
        foreach(var v in raycheck) {
            if(v.collider != null) {
                ShipCell cell = v.collider.gameObject.GetComponent<ShipCell>();
                if(cell) {
                    return cell;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// m_tap is false only if HandleDragging ran, which is the case in which cells were
    /// highlighted, so the highlight is cancelled only then.
    /// </summary>
    void HandleMouseUp() {
        if(!m_tap) {
            m_ship.CancelHighlight();
        }
        BuildCamera.Instance.OnModuleDragEnd();
        m_isDraggingModule = false;
        m_wasDraggingModule = true;
        // Dropping over UI destroys the dragged object; a module lifted from the ship has already
        // been cleared from it, so it is removed.
        if(MouseOverFix.Instance.isOver) {
            Destroy(m_dragModule.gameObject);
            return;
        }
        Vector3 worldP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector2 moduleSize = m_dragModule.GetSizeVector();
        // The origin is shifted by half the footprint minus one cell per axis, so with the cursor
        // at the module's centre the ray finds the cell used as its grid origin. A 3x2 module
        // shifts by (1, 0.5).
        moduleSize.x = (moduleSize.x - 1) / 2;
        moduleSize.y = (moduleSize.y - 1) / 2;
        Ray ray = new Ray(worldP - (Vector3)moduleSize, Vector3.forward * 1000);
        ShipCell cell = RaycastCell(ray);
        if(cell) {
            IntVector2 upperLeft = cell.GridPosition;
            IntVector2 size = m_dragModule.GetSize();
            Ship.ModulePlacement placement = m_ship.CanPlace(upperLeft.x, upperLeft.y, size.x, size.y, m_dragModule);
            switch(placement) {
                case Ship.ModulePlacement.Valid:
                    // A module lifted from this ship already pushed an undo state at pickup, so
                    // only new modules push one here.
                    if(m_dragModule.ship != m_ship) {
                        m_ship.AddCurrentToUndo();
                    }
                    m_ship.PlaceModule(upperLeft.x, upperLeft.y, m_dragModule, true);
                    break;
                case Ship.ModulePlacement.BlockedByOthers:
                    if(m_dragModule.ship != m_ship) {
                        m_ship.AddCurrentToUndo();
                    }
                    // Modules overlapped by the footprint are removed before placing.
                    m_ship.ClearModules(upperLeft.x, upperLeft.y, size.x, size.y);
                    m_ship.PlaceModule(upperLeft.x, upperLeft.y, m_dragModule, true);
                    break;
                case Ship.ModulePlacement.Invalid:
                    Destroy(m_dragModule.gameObject);
                    break;
                // Any other placement result leaves the object neither placed nor destroyed.
                default:
                    break;
            }
        } else {
            Destroy(m_dragModule.gameObject);
        }
    }

    /// <summary>
    /// Marks the gesture as a drag and not a tap, which HandleMouseUp checks.
    /// </summary>
    void HandleDragging() {
        m_tap = false;
        Vector3 worldP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector2 moduleSize = m_dragModule.GetSizeVector();
        moduleSize.x = (moduleSize.x - 1) / 2;
        moduleSize.y = (moduleSize.y - 1) / 2;
        Ray ray = new Ray(worldP - (Vector3)moduleSize, Vector3.forward * 1000);
        ShipCell cell = RaycastCell(ray);
        // Reset to the raw cursor point so the module follows the cursor freely unless the cell
        // below has flags, in which case it snaps to the cell plus the footprint offset.
        worldP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if(cell != null) {
            if(cell.GetModuleFlags() > 0) {
                worldP = cell.transform.position + (Vector3)moduleSize;
            }
            // The tint previews what a drop here would do: green places, yellow replaces other
            // modules, red is refused.
            Ship.ModulePlacement placement = m_ship.CanPlace(cell.GridPosition.x, cell.GridPosition.y, m_dragModule.GetSize().x, m_dragModule.GetSize().y, m_dragModule);
            switch(placement) {
                case Ship.ModulePlacement.Valid:
                    m_dragModule.SetColor(Color.green);
                    break;
                case Ship.ModulePlacement.BlockedByOthers:
                    m_dragModule.SetColor(Color.yellow);
                    break;
                case Ship.ModulePlacement.Invalid:
                    m_dragModule.SetColor(Color.red);
                    break;
                default:
                    break;
            }
        }
        // A fixed z of -1 keeps the dragged module in front of the ship layer.
        worldP.z = -1;
        m_dragModule.transform.position = worldP;
        BuildCamera.Instance.OnModuleDrag();
    }

    /// <summary>
    /// Starts a new gesture: tap until dragged, not panning, and distance measured from here.
    /// </summary>
    void HandleMouseDown() {
        m_tap = true;
        m_isPanning = false;
        m_mouseDownTimer = 0;
        m_mouseDownPosition = Input.mousePosition;
    }

    public void ButtonDrag(ModuleButton button) {
        var flow = BehaviourSingleton<FirstTimeFlow>.Instance.data;
        // While the first-time flow restricts categories, only listed module names may be dragged,
        // and nothing may be dragged while a tap is forced.
        if((flow.isModuleCategoryForced && !flow.canUseModules.Contains(button.GetModulePrefab().name)) || BehaviourSingleton<FirstTimeFlow>.Instance.ForcedTap) {
            return;
        }
        // Remembered so later taps and long presses on empty cells spawn this prefab.
        m_lastModulePrefab = button.GetModulePrefab();
        m_dragModule = button.GetModuleInstance();
        m_dragModule.SetKey(m_lastModulePrefab.name);
        m_isDraggingModule = true;
        m_ship.HighlightCells(m_dragModule);
        BuildCamera.Instance.OnModuleDragStart(false);
    }

    public bool IsDraggingModule {
        get {
            return m_isDraggingModule;
        }
    }

    public Ship ship {
        set {
            m_ship = value;
        }
        get {
            return m_ship;
        }
    }
}
}

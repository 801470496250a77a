/*
 * Builds a ship from a blueprint's cell grid, keeps the modules placed on those cells and, in
 * battle, flies and damages it. Building goes through CanPlace, PlaceModule and the Clear methods,
 * while save strings from GetShipSaveData back both the original layout and the undo stack.
 * StartBattle makes the Rigidbody2D dynamic, derives speed and turn caps from powered engines and
 * builds a movement manager, which FixedUpdate then uses to steer at the closest enemy. Damage is
 * routed by grid position to modules, and DestroyModule recomputes power and reports lost guns or
 * the ship's end to BattleManager.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ShipBuilding.Modules;
using UnityEngine;
using Utils;

public class Ship : MonoBehaviour
{
	/// <summary>
	/// Listed in the order GetBattleFaults checks them; IsBattleReady reports the first that
	/// applies.
	/// </summary>
	public enum BuildFaults
	{
		Valid,
		NoGuns,
		NoPower,
		NoEngine,
		NotFull
	}

	/// <summary>
	/// BlockedByOthers means every cell suits the module type but at least one is taken; Invalid
	/// wins over it.
	/// </summary>
	public enum ModulePlacement
	{
		Valid,
		BlockedByOthers,
		Invalid
	}

	/// <summary>
	/// Saved coordinates are grid positions minus the blueprint's module offset fix.
	/// </summary>
	private class ModuleSaveData
	{
		public string name;
		public int x;
		public int y;
	}

	private class SaveData
	{
		public string blueprint;
		public List<ModuleSaveData> modules = new List<ModuleSaveData>();
	}

	private const float FADE_TIME = 0.5f;
	private const float MODULE_Z = -0.1f;
	private const float CELL_Z = -0.2f;
	private const float LINE_STEP = 0.25f;
	private const float MOVEMENT_STATE_TIME = 3f;

	[SerializeField]
	private Sprite m_cellSprite;

	[SerializeField]
	private Effect m_explosionEffect;

	private Data.Blueprint m_blueprint;
	/// <summary>
	/// Flat grid indexed by x + y * width; null where the blueprint has no cell or the cell's mod
	/// is inactive.
	/// </summary>
	private ShipCell[] m_cells;
	private readonly List<ShipCell> m_cellList = new List<ShipCell>();
	/// <summary>
	/// Each placed module with the grid cell it was placed at, the covered cell with the smallest x
	/// and y.
	/// </summary>
	private readonly Dictionary<Module, IntVector2> m_modules = new Dictionary<Module, IntVector2>();
	/// <summary>
	/// Save strings pushed by AddCurrentToUndo, newest on top.
	/// </summary>
	private readonly Stack<string> m_undos = new Stack<string>();
	private string m_originalData;
	/// <summary>
	/// Bit mask of active blueprint mods: bit i set means mod i is active.
	/// </summary>
	private int m_mods;
	private int m_side;
	private bool m_isGridVisible;
	private bool m_isMainPlayer;
	private bool m_isBeingBuilt;
	private bool m_isGameOver;
	private bool m_isInBattle;
	private bool m_hasGuns;
	/// <summary>
	/// Set by ImminentExplode, for example when generation drops to zero; Update then destroys
	/// random modules one at a time.
	/// </summary>
	private bool m_imminentExplosion;

	private Rigidbody2D m_body;
	private SpriteRenderer m_spriteRenderer;
	private Texture2D m_normalMap;
	private readonly List<SpriteRenderer> m_modRenderers = new List<SpriteRenderer>();
	private bool m_graphicsLoaded;
	private float m_alpha = 1f;

	private List<Ship> m_enemies = new List<Ship>();
	private ShipMovementManager m_movement;
	private float m_maxSpeed;
	private float m_maxTurn;
	private float m_speedBoost;
	private float m_turnBoost;
	private float m_boostTime;
	private Vector2 m_stoppedVelocity;
	private float m_stoppedAngularVelocity;

	private void Awake()
	{
		m_body = GetComponent<Rigidbody2D>();
		m_spriteRenderer = GetComponent<SpriteRenderer>();
		// Kinematic while building so physics leaves the ship still; StartBattle makes it dynamic.
		m_body.isKinematic = true;
	}

	private void Update()
	{
		// Fades in from whatever alpha LoadGraphics set: from 0 it takes FADE_TIME, 0.5 s, to
		// reach 1.
		if (m_alpha < 1f)
		{
			SetAlpha(Mathf.Min(1f, m_alpha + Time.deltaTime / FADE_TIME));
		}
		if (!m_isInBattle)
		{
			return;
		}
		UpdateHealthGrid();
		// The chance per second grows with the share of empty cells: with 30 of 40 cells holding
		// modules, destroyed is 0.25, so the chance is the base plus a quarter of the multiplier,
		// scaled by deltaTime to a per-frame chance.
		if (m_imminentExplosion && m_modules.Count > 0)
		{
			float destroyed = 1f - (float)GetAliveCellCount() / GetRealCellCount;
			Settings settings = Settings.Instance;
			if (Random.value < (settings.shipImminentDestructionBaseChange + settings.shipImminentDestructionMultiplier * destroyed) * Time.deltaTime)
			{
				// The keys are copied to a list so one can be picked at random by index.
				DestroyModule(new List<Module>(m_modules.Keys)[Random.Range(0, m_modules.Count)]);
			}
		}
	}

	private void FixedUpdate()
	{
		if (!m_isInBattle)
		{
			return;
		}
		Ship target = GetClosestEnemy();
		if (target == null)
		{
			return;
		}
		Settings settings = Settings.Instance;
		float angle = MathUtil.RelativeAngle(gameObject, target.gameObject);
		float distance = ((Vector2)(target.transform.position - transform.position)).magnitude;
		// The movement manager turns angle and distance into a requested direction and turn, which
		// the lines below apply as forces.
		m_movement.Update(this, target, angle, distance);
		foreach (Module module in m_modules.Keys)
		{
			AfterBurner burner = module as AfterBurner;
			if (burner != null)
			{
				// Each afterburner decides from the absolute angle to the target whether to fire.
				burner.TryToActivate(Mathf.Abs(angle));
			}
		}
		// A boost lasts the duration given to AddBurnerBoost; boosted caps grow by the boost
		// fraction, so a 0.5 speed boost gives 1.5 times m_maxSpeed.
		m_boostTime -= Time.deltaTime;
		bool boosted = m_boostTime > 0f;
		float maxSpeed = m_maxSpeed * (boosted ? 1f + m_speedBoost : 1f);
		float maxTurn = m_maxTurn * (boosted ? 1f + m_turnBoost : 1f);

		Vector2 direction = m_movement.requestedRelativeDirection;
		// Side thrust is always scaled; backward thrust only when y is negative.
		direction.x *= settings.shipSideThrustMultiplier;
		if (direction.y < 0f)
		{
			direction.y *= settings.shipBackThrustMultiplier;
		}
		// A force of mass times cap over shipCapReachSeconds gives an acceleration that would
		// reach the speed cap from rest in that many seconds at full input; the clamp below then
		// holds speed at the cap.
		m_body.AddRelativeForce(direction * m_body.mass * maxSpeed / settings.shipCapReachSeconds);
		if (m_body.velocity.magnitude > maxSpeed)
		{
			m_body.velocity = m_body.velocity.normalized * maxSpeed;
		}

		float turn = m_movement.requestedRelativeAngle;
		// The wanted rate closes the remaining angle in shipTurnAheadSeekTime seconds within the
		// turn cap: with a seek time of 0.5, 90 degrees wants 180 per second before the clamp.
		float wanted = Mathf.Clamp(turn / settings.shipTurnAheadSeekTime, -maxTurn, maxTurn);
		// Near the target angle the rate is set outright so the ship settles; farther off it moves
		// toward the wanted rate by the cap over shipCapReachSeconds per second.
		m_body.angularVelocity = Mathf.Abs(turn) < settings.shipTurnMagnetAngle ? wanted : Mathf.MoveTowards(m_body.angularVelocity, wanted, maxTurn / settings.shipCapReachSeconds * Time.deltaTime);
	}

	// Loading and saving

	public void LoadBlueprint(Data.Blueprint blueprint)
	{
		m_blueprint = blueprint;
		m_cells = new ShipCell[blueprint.width * blueprint.height];
		for (int y = 0; y < blueprint.height; y++)
		{
			for (int x = 0; x < blueprint.width; x++)
			{
				int i = x + y * blueprint.width;
				int mod = blueprint.modGrid[i];
				// A cell exists where the grid value is positive and either its mod number is 0,
				// so it belongs to no mod, or bit mod - 1 is active.
				if (blueprint.grid[i] > 0 && (mod == 0 || IsModActive(mod - 1)))
				{
					m_cells[i] = new GameObject("Cell").AddComponent<ShipCell>();
					m_cells[i].Init(transform, new IntVector2(x, y), CellToLocal(x, y, 1, 1, CELL_Z), (int)blueprint.grid[i], m_cellSprite);
					m_cellList.Add(m_cells[i]);
				}
			}
		}
		List<Vector2> points = blueprint.BuildCollisionPointList();
		for (int i = 0; i < points.Count; i++)
		{
			// Shifted by half the grid size so the collider uses the same centred frame as
			// CellToLocal.
			points[i] -= gridSize * 0.5f;
		}
		GetComponent<PolygonCollider2D>().points = points.ToArray();
		HideGrid(true);
		CancelHighlight();
		// Records the empty layout; LoadData overwrites it once modules are in.
		m_originalData = GetShipSaveData();
	}

	public void LoadData(string data, bool loadGraphics = false, bool instant = false)
	{
		// The save string is parsed here for the blueprint name and again in LoadModules for the
		// modules.
		LoadBlueprint(Data.BlueprintDatabase.Instance.GetBlueprint(JsonConvert.DeserializeObject<SaveData>(data).blueprint));
		LoadModules(data);
		m_originalData = GetShipSaveData();
		if (loadGraphics)
		{
			LoadGraphics(!instant);
		}
	}

	private void LoadModules(string data)
	{
		// Existing modules are removed and destroyed first, so a load replaces the layout rather
		// than adding to it.
		ClearAllModules();
		IntVector2 fix = m_blueprint.GetModuleOffsetFix();
		foreach (ModuleSaveData saved in JsonConvert.DeserializeObject<SaveData>(data).modules)
		{
			Module module = Instantiate(Data.ModuleDatabase.Instance.GetModulePrefab(saved.name));
			module.SetKey(saved.name);
			PlaceModule(saved.x + fix.x, saved.y + fix.y, module, false);
		}
	}

	public string GetShipSaveData()
	{
		SaveData data = new SaveData();
		data.blueprint = m_blueprint.name;
		IntVector2 fix = m_blueprint.GetModuleOffsetFix();
		foreach (KeyValuePair<Module, IntVector2> pair in m_modules)
		{
			data.modules.Add(new ModuleSaveData { name = pair.Key.GetKey(), x = pair.Value.x - fix.x, y = pair.Value.y - fix.y });
		}
		// Sorted by y then x so the same layout always gives the same string whatever the
		// dictionary order, keeping saves comparable with the original data.
		data.modules.Sort((a, b) => a.y != b.y ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x));
		return JsonConvert.SerializeObject(data);
	}

	public string GetOriginalData()
	{
		return m_originalData;
	}

	public void SetCurrentAsOriginal()
	{
		m_originalData = GetShipSaveData();
		m_undos.Clear();
	}

	public void ForceOriginalData(string data)
	{
		m_originalData = data;
	}

	public void CancelChanges()
	{
		// Restores the baseline; the undo history no longer applies to it and is dropped.
		LoadModules(m_originalData);
		m_undos.Clear();
	}

	/// <summary>
	/// Callers push the layout before a change, so Undo returns to the state before it.
	/// </summary>
	public void AddCurrentToUndo()
	{
		m_undos.Push(GetShipSaveData());
	}

	public bool HasUndos()
	{
		return m_undos.Count > 0;
	}

	public void Undo()
	{
		if (m_undos.Count > 0)
		{
			LoadModules(m_undos.Pop());
		}
	}

	// Building

	public ModulePlacement CanPlace(int x, int y, int width, int height, Module module)
	{
		// For a 2x1 module, if both cells allow its type and one already holds a module the result
		// is BlockedByOthers; if either cell is missing or of the wrong type, Invalid is returned
		// at once.
		ModulePlacement result = ModulePlacement.Valid;
		for (int j = y; j < y + height; j++)
		{
			for (int i = x; i < x + width; i++)
			{
				ShipCell cell = GetCell(i, j);
				// A missing cell, off the grid or absent from the blueprint, or a cell whose flags
				// lack the module's type bit.
				if (cell == null || (cell.GetModuleFlags() & (int)module.type) == 0)
				{
					return ModulePlacement.Invalid;
				}
				if (cell.GetModule() != null)
				{
					result = ModulePlacement.BlockedByOthers;
				}
			}
		}
		return result;
	}

	public void PlaceModule(int x, int y, Module module, bool byPlayer)
	{
		// Precondition: every covered cell exists, as CanPlace checks; for a missing one GetCell
		// returns null below.
		IntVector2 size = module.GetSize();
		module.ship = this;
		module.transform.SetParent(transform, false);
		// Centred on the covered block: a 2x2 module at (3, 4) on a 10x10 grid sits at local (-1,
		// 0).
		module.transform.localPosition = CellToLocal(x, y, size.x, size.y, MODULE_Z);
		module.transform.localRotation = Quaternion.identity;
		module.SetColor(Color.white);
		for (int j = y; j < y + size.y; j++)
		{
			for (int i = x; i < x + size.x; i++)
			{
				GetCell(i, j).SetModule(module);
			}
		}
		m_modules[module] = new IntVector2(x, y);
		if (byPlayer)
		{
			module.OnModulePlaced();
			Audio.UIAudio.Instance.PlayModulePlaceSound();
		}
		UpdatePowerMeter();
	}

	public void ClearModule(Module module)
	{
		// Scans every cell, so a module of any size is cleared without knowing its position.
		foreach (ShipCell cell in m_cellList)
		{
			if (cell.GetModule() == module)
			{
				cell.SetModule(null);
			}
		}
		m_modules.Remove(module);
		UpdatePowerMeter();
	}

	public void ClearModules(int x, int y, int width, int height)
	{
		for (int j = y; j < y + height; j++)
		{
			for (int i = x; i < x + width; i++)
			{
				// Once a module is cleared its other cells in the area read null, so each module
				// is cleared and destroyed once.
				Module module = GetCell(i, j).GetModule();
				if (module != null)
				{
					ClearModule(module);
					Destroy(module.gameObject);
				}
			}
		}
	}

	public void ClearAllModules()
	{
		// Iterates a copy because ClearModule removes from m_modules, which would break
		// enumeration of the dictionary itself.
		foreach (Module module in new List<Module>(m_modules.Keys))
		{
			ClearModule(module);
			Destroy(module.gameObject);
		}
	}

	public Transform GetCellTransformAt(int x, int y)
	{
		return GetCell(x, y).transform;
	}

	public void ShowGrid(bool instant)
	{
		SetGridVisible(true);
	}

	public void HideGrid(bool instant)
	{
		SetGridVisible(false);
	}

	private void SetGridVisible(bool visible)
	{
		m_isGridVisible = visible;
		foreach (ShipCell cell in m_cellList)
		{
			cell.SetVisible(visible);
		}
	}

	public void HighlightCells(Module module)
	{
		IntVector2 size = module.GetSize();
		foreach (ShipCell cell in m_cellList)
		{
			// Each cell is tried as the module's smallest-x, smallest-y cell: full alpha where it
			// fits, even over other modules, else 0.1.
			bool fits = CanPlace(cell.GridPosition.x, cell.GridPosition.y, size.x, size.y, module) != ModulePlacement.Invalid;
			cell.SetColor(fits ? CellColor(cell, 1f) : CellColor(cell, 0.1f));
		}
	}

	public void HighlightEmptyCells()
	{
		foreach (ShipCell cell in m_cellList)
		{
			cell.SetColor(cell.GetModule() == null ? Color.red : CellColor(cell, 0.5f));
		}
	}

	public void CancelHighlight()
	{
		foreach (ShipCell cell in m_cellList)
		{
			cell.SetColor(CellColor(cell, 0.5f));
		}
	}

	private Color CellColor(ShipCell cell, float alpha)
	{
		Color color = Data.Blueprint.GetModuleColor((ModuleTypes)cell.GetModuleFlags());
		color.a = alpha;
		return color;
	}

	public void HighLightMod(int mod)
	{
		for (int i = 0; i < m_modRenderers.Count; i++)
		{
			// A mod renderer shows when its mod is active or it is the one previewed; -1 previews
			// none.
			m_modRenderers[i].enabled = IsModActive(i) || i == mod;
		}
	}

	public void HidePreviewMods()
	{
		HighLightMod(-1);
	}

	private bool IsModActive(int mod)
	{
		// mod is a 0-based index, so mod 2 tests the bit of value 4.
		return (m_mods & (1 << mod)) != 0;
	}

	public void SetUIPowerPercentage()
	{
		float generation = GetPowerGeneration();
		float usage = GetPowerUsage();
		PowerMeter.Instance.UpdateMeter(generation, usage, generation / usage);
	}

	private void UpdatePowerMeter()
	{
		if (m_isMainPlayer && m_isBeingBuilt)
		{
			SetUIPowerPercentage();
		}
	}

	// Graphics

	public void LoadGraphics(bool fadeIn = true, bool normalMap = true)
	{
		if (m_graphicsLoaded)
		{
			return;
		}
		m_graphicsLoaded = true;
		// All graphics are loaded by blueprint name under ShipGraphics and handed back to the
		// cache in DisposeGraphics.
		m_spriteRenderer.sprite = ShipSpriteCache.Load("ShipGraphics/" + m_blueprint.name, m_spriteRenderer);
		if (normalMap)
		{
			m_normalMap = ShipSpriteCache.LoadNormal("ShipGraphics/" + m_blueprint.name, m_spriteRenderer);
			m_spriteRenderer.material.SetTexture("_BumpMap", m_normalMap);
		}
		for (int i = 0; i < m_blueprint.mods.Count; i++)
		{
			Data.Blueprint.Mod mod = m_blueprint.mods[i];
			SpriteRenderer modRenderer = new GameObject(mod.name).AddComponent<SpriteRenderer>();
			modRenderer.sprite = ShipSpriteCache.Load("ShipGraphics/" + mod.spriteName, modRenderer);
			modRenderer.transform.SetParent(transform, false);
			modRenderer.transform.localPosition = new Vector3(mod.spriteX, mod.spriteY, 0f);
			m_modRenderers.Add(modRenderer);
		}
		HidePreviewMods();
		// Alpha 0 lets Update fade the sprite in; only the main sprite's colour changes.
		SetAlpha(fadeIn ? 0f : 1f);
	}

	public void DisposeGraphics()
	{
		if (!m_graphicsLoaded)
		{
			return;
		}
		m_graphicsLoaded = false;
		ShipSpriteCache.UnloadSprite(m_spriteRenderer.sprite);
		m_spriteRenderer.sprite = null;
		if (m_normalMap != null)
		{
			ShipSpriteCache.UnloadTexture(m_normalMap);
			m_normalMap = null;
		}
		foreach (SpriteRenderer modRenderer in m_modRenderers)
		{
			ShipSpriteCache.UnloadSprite(modRenderer.sprite);
			Destroy(modRenderer.gameObject);
		}
		m_modRenderers.Clear();
	}

	public void SetVisibleInstant()
	{
		SetAlpha(1f);
	}

	private void SetAlpha(float alpha)
	{
		m_alpha = alpha;
		m_spriteRenderer.color = new Color(1f, 1f, 1f, alpha);
	}

	// What the ship tells

	public List<BuildFaults> GetBattleFaults()
	{
		List<BuildFaults> faults = new List<BuildFaults>();
		if (!HasGuns())
		{
			faults.Add(BuildFaults.NoGuns);
		}
		if (GetPowerGeneration() < GetPowerUsage())
		{
			faults.Add(BuildFaults.NoPower);
		}
		if (!HasModule<Engine>())
		{
			faults.Add(BuildFaults.NoEngine);
		}
		if (GetAliveCellCount() < GetRealCellCount)
		{
			faults.Add(BuildFaults.NotFull);
		}
		return faults;
	}

	public BuildFaults IsBattleReady()
	{
		List<BuildFaults> faults = GetBattleFaults();
		return faults.Count > 0 ? faults[0] : BuildFaults.Valid;
	}

	public bool isValid
	{
		get { return GetBattleFaults().Count == 0; }
	}

	public Dictionary<ModuleCategories, int> GetModuleCounts()
	{
		Dictionary<ModuleCategories, int> counts = new Dictionary<ModuleCategories, int>();
		foreach (Module module in m_modules.Keys)
		{
			int count;
			counts.TryGetValue(module.category, out count);
			counts[module.category] = count + 1;
		}
		return counts;
	}

	public Dictionary<ModuleCategories, int> GetModuleDistributionData()
	{
		Dictionary<ModuleCategories, int> data = new Dictionary<ModuleCategories, int>();
		ModuleCategories[] categories = { ModuleCategories.Energy, ModuleCategories.Missile, ModuleCategories.Ballistic, ModuleCategories.Shield, ModuleCategories.Armor };
		foreach (ModuleCategories category in categories)
		{
			data[category] = 0;
			foreach (Module module in m_modules.Keys)
			{
				// Categories are flags, so a module matching several of these five counts toward
				// each, in cells: a 2x2 module adds 4.
				if ((module.category & category) != 0)
				{
					data[category] += module.GetSize().x * module.GetSize().y;
				}
			}
		}
		return data;
	}

	public int moduleCount
	{
		get { return m_modules.Count; }
	}

	public int GetBlueprintSize()
	{
		return m_blueprint.size;
	}

	public int GetRealCellCount
	{
		get { return m_cellList.Count; }
	}

	private int GetAliveCellCount()
	{
		int count = 0;
		foreach (ShipCell cell in m_cellList)
		{
			if (cell.GetModule() != null)
			{
				count++;
			}
		}
		return count;
	}

	public Vector2 gridSize
	{
		get { return new Vector2(m_blueprint.width, m_blueprint.height); }
	}

	public string GetName()
	{
		return m_blueprint.bpName;
	}

	public string GetRawName()
	{
		return m_blueprint.bpName;
	}

	public string GetClassName()
	{
		return Data.BlueprintDatabase.Instance.LocalizedCategoryName(m_blueprint.category);
	}

	public string GetDescription()
	{
		return m_blueprint.bpDescription;
	}

	public string blueprintId
	{
		get { return m_blueprint.name; }
	}

	public int requiredLevel
	{
		get { return m_blueprint.requiredLevel; }
	}

	public int GetCost()
	{
		return m_blueprint.cost;
	}

	public int hardCost
	{
		get { return m_blueprint.hardCost; }
	}

	public int GetHardCost(int softAmount)
	{
		return MathUtil.ShipPriceSoftToHardWithDiscount(m_blueprint, softAmount, m_blueprint.cost, m_blueprint.hardCost);
	}

	public int durability
	{
		get { return m_blueprint.durability; }
	}

	public float hardRewardForTrade
	{
		get { return m_blueprint.hardReward; }
	}

	public bool hasSupport
	{
		get { return m_blueprint.supportShip != null; }
	}

	public int ModCount()
	{
		return m_blueprint.mods.Count;
	}

	public int mods
	{
		set { m_mods = value; }
	}

	public bool isGridVisible
	{
		get { return m_isGridVisible; }
	}

	public bool isMainPlayer
	{
		set { m_isMainPlayer = value; }
	}

	public bool isBeingBuilt
	{
		set { m_isBeingBuilt = value; }
	}

	public bool isSupport { get; set; }

	public SpriteRenderer spriteRenderer
	{
		get { return m_spriteRenderer; }
	}

	public float GetDPS()
	{
		float dps = 0f;
		foreach (Module module in m_modules.Keys)
		{
			Gun gun = module as Gun;
			if (gun != null)
			{
				// damage / attackSpeed treats attackSpeed as seconds per shot: 10 damage every 0.5
				// gives 20.
				dps += gun.damage / gun.attackSpeed;
			}
		}
		return dps;
	}

	public float GetSpeed()
	{
		return m_maxSpeed;
	}

	public long GetMass()
	{
		float mass = 0f;
		foreach (Module module in m_modules.Keys)
		{
			mass += module.mass;
		}
		return Mathf.RoundToInt(mass);
	}

	public long GetHP()
	{
		float hp = 0f;
		foreach (Module module in m_modules.Keys)
		{
			hp += module.maxHealth;
		}
		return Mathf.RoundToInt(hp);
	}

	public bool HasGuns()
	{
		return HasModule<Gun>();
	}

	private bool HasModule<T>() where T : Module
	{
		foreach (Module module in m_modules.Keys)
		{
			if (module is T)
			{
				return true;
			}
		}
		return false;
	}

	public float maxRange
	{
		get
		{
			float range = 0f;
			foreach (Module module in m_modules.Keys)
			{
				Gun gun = module as Gun;
				if (gun != null && gun.range > range)
				{
					range = gun.range;
				}
			}
			return range;
		}
	}

	private float GetPowerGeneration()
	{
		float generation = 0f;
		foreach (Module module in m_modules.Keys)
		{
			generation += module.powerGeneration;
		}
		return generation;
	}

	private float GetPowerUsage()
	{
		float usage = 0f;
		foreach (Module module in m_modules.Keys)
		{
			usage += module.powerUsage;
		}
		return usage;
	}

	// Battle

	public int side
	{
		get { return m_side; }
		set
		{
			m_side = value;
			// The side number is also the physics layer of the ship and of each cell, and mask is
			// that layer's bit: side 8 gives 256.
			gameObject.layer = value;
			foreach (ShipCell cell in m_cellList)
			{
				cell.gameObject.layer = value;
			}
		}
	}

	public int mask
	{
		get { return 1 << m_side; }
	}

	public bool isGameOver
	{
		get { return m_isGameOver; }
		set { m_isGameOver = value; }
	}

	public bool isInBattle
	{
		get { return m_isInBattle; }
	}

	public void SetEnemies(List<Ship> enemies)
	{
		m_enemies = enemies;
	}

	public void StartBattle(int side)
	{
		this.side = side;
		m_isInBattle = true;
		m_body.isKinematic = false;
		m_body.mass = GetMass();
		foreach (ShipCell cell in m_cellList)
		{
			cell.GetComponent<BoxCollider2D>().enabled = false;
		}
		foreach (Module module in m_modules.Keys)
		{
			module.SetSide(side);
			module.StartBattle(m_enemies);
		}
		UpdatePower();
		// Start-of-battle state, so DestroyModule reports lost guns only once.
		m_hasGuns = HasGuns();
		// Built after the modules are set up, using the gun range they have now.
		m_movement = CreateMovement();
	}

	private ShipMovementManager CreateMovement()
	{
		ShipMovementManager movement = new ShipMovementManager();
		// Taken once, so the states keep this range even after guns are destroyed.
		float range = maxRange;
		System.Func<ShipMovementState.CompletionEvalData, bool> timeout = d => d.time > MOVEMENT_STATE_TIME;
		movement.AddState(0f, 180f, range, float.MaxValue, new ForwardTurnToEnemyUntilAtRange(null, timeout + (d => d.distanceToTarget < range)));
		movement.AddState(0f, 180f, range, float.MaxValue, new ForwardTurnToEnemy(null, timeout));
		movement.AddState(0f, 180f, range, float.MaxValue, new TurnToEnemyWaitForward(true, null, timeout));
		movement.AddState(0f, 180f, 0f, range, new StopTurnToEnemy(null, timeout));
		movement.AddState(0f, 180f, 0f, range, new DriftTurnToEnemy(null, timeout));
		movement.AddState(0f, 180f, 0f, range, new BackwardTurnToEnemy(null, timeout));
		movement.AddState(0f, 180f, 0f, range, new ForwardStrafeTurnToEnemy(null, timeout));
		movement.AddState(0f, 30f, 0f, range, new SidewaysTurnToEnemy(null, timeout));
		movement.AddState(0f, 180f, 0f, range * 0.3f, new ForwardAwayFromEnemy(null, timeout));
		return movement;
	}

	private Ship GetClosestEnemy()
	{
		Ship closest = null;
		float best = float.MaxValue;
		foreach (Ship enemy in m_enemies)
		{
			if (enemy != null)
			{
				// Squared distance is enough for comparing; null entries are skipped.
				float distance = ((Vector2)(enemy.transform.position - transform.position)).sqrMagnitude;
				if (distance < best)
				{
					best = distance;
					closest = enemy;
				}
			}
		}
		return closest;
	}

	private void UpdatePower()
	{
		float generation = GetPowerGeneration();
		float usage = 0f;
		float enginePower = 0f;
		float turnSpeed = 0f;
		foreach (Module module in m_modules.Keys)
		{
			// Modules are powered in dictionary order while the total fits: with 10 generated and
			// uses of 6, 6 and 3, the first and third are powered and the second is not.
			bool powered = usage + module.powerUsage <= generation;
			module.powered = powered;
			if (powered)
			{
				usage += module.powerUsage;
			}
			Engine engine = module as Engine;
			if (engine != null && powered)
			{
				enginePower += engine.enginePower;
				turnSpeed += engine.turnSpeed;
			}
		}
		Settings settings = Settings.Instance;
		float mass = GetMass();
		// Only powered engines count, so losing generation can slow the ship; more mass lowers
		// both caps.
		m_maxSpeed = enginePower * m_blueprint.baseMovementSpeed / (mass * settings.shipForceCapMassMultiplier);
		m_maxTurn = turnSpeed * m_blueprint.baseTurnSpeed * settings.shipTurnCapMassDivider / (mass * settings.shipTurnCapMassMultiplier);
	}

	public void AddBurnerBoost(float movementBoost, float turnBoost, float duration)
	{
		m_speedBoost = movementBoost;
		m_turnBoost = turnBoost;
		m_boostTime = duration;
	}

	public void StopShip()
	{
		m_stoppedVelocity = m_body.velocity;
		m_stoppedAngularVelocity = m_body.angularVelocity;
		// Kinematic with zero velocity freezes the ship; RestartShip restores the saved
		// velocities.
		m_body.isKinematic = true;
		m_body.velocity = Vector2.zero;
		m_body.angularVelocity = 0f;
	}

	public void RestartShip()
	{
		m_body.isKinematic = false;
		m_body.velocity = m_stoppedVelocity;
		m_body.angularVelocity = m_stoppedAngularVelocity;
	}

	public void ImminentExplode()
	{
		m_imminentExplosion = true;
	}

	public void Impact(Vector3 force, Vector3 push, Vector3 point)
	{
		m_body.AddForceAtPosition(force, point, ForceMode2D.Impulse);
		// Besides the impulse at the hit point, the ship is moved directly by push over its mass,
		// so heavy ships shift less.
		transform.position += push / m_body.mass;
	}

	// Damage

	public IntVector2 GetCellPos(Vector2 point)
	{
		Vector3 local = transform.InverseTransformPoint(point);
		// Local coordinates are centred, so half the grid size is added before flooring: on a
		// 10-wide grid local x -4.2 gives 0.8, cell 0.
		return new IntVector2(Mathf.FloorToInt(local.x + m_blueprint.width * 0.5f), Mathf.FloorToInt(local.y + m_blueprint.height * 0.5f));
	}

	public IntVector2 GetCellPos(Vector2 direction, Vector2 point, float depth)
	{
		// Walks from the hit point along direction in 0.25-cell steps, no farther than depth or
		// the grid diagonal, and returns the first cell holding a module, else the cell at the
		// point itself.
		float length = Mathf.Min(depth, gridSize.magnitude);
		for (float d = 0f; d <= length; d += LINE_STEP)
		{
			IntVector2 pos = GetCellPos(point + direction.normalized * d);
			ShipCell cell = GetCell(pos.x, pos.y);
			if (cell != null && cell.GetModule() != null)
			{
				return pos;
			}
		}
		return GetCellPos(point);
	}

	public ShipCell FindClosestGridCellWithModule(IntVector2 pos)
	{
		ShipCell closest = null;
		float best = float.MaxValue;
		foreach (ShipCell cell in m_cellList)
		{
			if (cell.GetModule() != null && (cell.GridPosition - pos).sqrMagnitude < best)
			{
				best = (cell.GridPosition - pos).sqrMagnitude;
				closest = cell;
			}
		}
		return closest;
	}

	public List<ShipCell> GetCellsInArea(IntVector2 center, float radius, bool includeEmpty)
	{
		List<ShipCell> cells = new List<ShipCell>();
		foreach (ShipCell cell in m_cellList)
		{
			// Radius is in cells and inclusive: radius 1 takes the centre and its four direct
			// neighbours.
			if ((includeEmpty || cell.GetModule() != null) && (cell.GridPosition - center).sqrMagnitude <= radius * radius)
			{
				cells.Add(cell);
			}
		}
		return cells;
	}

	public List<Module> GetModulesOnLine(Vector2 start, Vector2 end)
	{
		List<Module> modules = new List<Module>();
		// start and end are grid coordinates; each sample is rounded to the nearest cell, and each
		// module appears once, in the order met.
		Vector2 step = (end - start).normalized;
		float length = (end - start).magnitude;
		for (float d = 0f; d <= length; d += LINE_STEP)
		{
			Vector2 pos = start + step * d;
			ShipCell cell = GetCell(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
			if (cell != null && cell.GetModule() != null && !modules.Contains(cell.GetModule()))
			{
				modules.Add(cell.GetModule());
			}
		}
		return modules;
	}

	public Module GetRandomDamagedAliveModule()
	{
		List<Module> damaged = new List<Module>();
		foreach (Module module in m_modules.Keys)
		{
			if (module.health < module.maxHealth)
			{
				damaged.Add(module);
			}
		}
		return damaged.Count > 0 ? damaged[Random.Range(0, damaged.Count)] : null;
	}

	public void DealDamageAt(float damage, IntVector2 pos, bool hitClosest = true)
	{
		ShipCell cell = GetCell(pos.x, pos.y);
		// With hitClosest, a hit on an empty or missing cell moves to the nearest occupied cell;
		// without it the damage is dropped.
		if ((cell == null || cell.GetModule() == null) && hitClosest)
		{
			cell = FindClosestGridCellWithModule(pos);
		}
		if (cell != null && cell.GetModule() != null)
		{
			DealDamageToModule(cell.GetModule(), damage, true);
		}
	}

	public void DealExplosionDamage(float damage, IntVector2 center, float radius, float sameModuleDamageMultiplier)
	{
		List<Module> hit = new List<Module>();
		foreach (ShipCell cell in GetCellsInArea(center, radius, false))
		{
			Module module = cell.GetModule();
			if (module != null)
			{
				// A module's first cell in the area takes full damage and each further cell the
				// multiplier: a 2x2 module fully inside with multiplier 0.5 takes 2.5 times the
				// damage. Cells whose module was already destroyed read null and are skipped.
				DealDamageToModule(module, hit.Contains(module) ? damage * sameModuleDamageMultiplier : damage, true);
				hit.Add(module);
			}
		}
	}

	public void DealDamageToModule(Module module, float damage, bool reflect)
	{
		// Ignores modules already removed, so chained explosions cannot destroy one twice.
		if (!m_modules.ContainsKey(module))
		{
			return;
		}
		module.TakeDamage(damage * BattleManager.Instance.dmgMultiplier, reflect);
		if (module.health <= 0f)
		{
			DestroyModule(module);
		}
	}

	private void DestroyModule(Module module)
	{
		// Grid cell and position are read before the module is cleared and destroyed.
		IntVector2 pos = m_modules[module];
		Vector3 position = module.transform.position;
		ClearModule(module);
		EventManager.Send(new ModuleDestroyedEvent { module = module });
		EffectManager.Instance.SpawnExplosion(module.explosionRadius, m_explosionEffect, position);
		Destroy(module.gameObject);
		if (module.explosionDamage > 0f)
		{
			// Can destroy more modules through this method again, so a chain explosion can end the
			// battle before the checks below.
			DealExplosionDamage(module.explosionDamage, pos, module.explosionRadius, 1f);
		}
		// Outside battle, or when a nested call already destroyed the ship, nothing more is done,
		// so ShipDestroyed is sent once.
		if (!m_isInBattle)
		{
			return;
		}
		UpdatePower();
		if (m_hasGuns && !HasGuns())
		{
			m_hasGuns = false;
			BattleManager.Instance.GunsDestroyed(this);
		}
		if (m_modules.Count == 0)
		{
			m_isInBattle = false;
			BattleManager.Instance.ShipDestroyed(this);
			EffectManager.Instance.SpawnExplosion(gridSize.magnitude, m_explosionEffect, transform.position);
			Destroy(gameObject);
		}
		else if (GetPowerGeneration() <= 0f)
		{
			ImminentExplode();
		}
	}

	private void UpdateHealthGrid()
	{
		bool visible = Settings.Instance.isHealthGridVisible;
		foreach (ShipCell cell in m_cellList)
		{
			Module module = cell.GetModule();
			cell.SetVisible(visible && module != null);
			if (module != null)
			{
				// Health fraction maps red at 0 to green at full health, half transparent.
				Color color = Color.Lerp(Color.red, Color.green, module.health / module.maxHealth);
				color.a = 0.5f;
				cell.SetColor(color);
			}
		}
	}

	// Grid helpers

	private ShipCell GetCell(int x, int y)
	{
		if (x < 0 || y < 0 || x >= m_blueprint.width || y >= m_blueprint.height)
		{
			return null;
		}
		return m_cells[x + y * m_blueprint.width];
	}

	/// <summary>
	/// Returns the centre of a width by height block, with the grid centred on the ship's origin.
	/// </summary>
	private Vector3 CellToLocal(int x, int y, int width, int height, float z)
	{
		return new Vector3(x + width * 0.5f - m_blueprint.width * 0.5f, y + height * 0.5f - m_blueprint.height * 0.5f, z);
	}
}

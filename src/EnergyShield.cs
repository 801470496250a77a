/*
 * Energy shield that takes hits, drains its strength and regenerates over time, drawing hit
 * flashes through a shader with four points. TakeDamage takes off armor and multipliers and resets
 * the regeneration delay. A depleted shield turns off its collider, or deactivates the whole
 * object if it has no regeneration pool left. Update shows the build sprite until StartBattle is
 * called. After that, Update fades the shader points each frame and refills strength from a finite
 * pool once the delay runs out and the shield is powered. FlashPosition and Flash place the points
 * and set their brightness through the Set/Get helpers, which keep m_amounts and the material in
 * step.
 */
using UnityEngine;

public class EnergyShield : DestroyableObject {
	const int   SHADER_POINTS	= 4;
	const float FLASH_AMOUNT	= 1.0f;
	const float HIT_FLASH_AMOUNT= 0.9f;

	private class ShaderPointData {
		public Vector2 position;
		public float amount;
	}

	private float   m_maxStrength;
	private float   m_shieldStrength;
	private float   m_regeneration;
	private float   m_regenSpeed;

	private float m_delayLeft;
	private float m_regenerationDelay = 3.0f;
	[SerializeField]
	private float m_shieldVisibleTime = 1.0f;
	private SpriteRenderer m_renderer;
	private bool           m_powered  = true;

	private int    m_sliderIndex = 1;
	private Collider2D m_collider;

	private bool       m_battleStarted;
	private bool       m_isActive;
	private Material   m_material;
	private Sprite     m_battleSprite;
	private Color      m_battleColor;
	private int        m_armor;
	private float      m_explosiveDmgMultiplier;
	private int        m_side;

	[SerializeField]
	private Sprite     m_buildSprite;
	[SerializeField]
	private Material   m_buildMaterial;

	/// <summary>
	/// Indexed 1..SHADER_POINTS, so slot 0 is never used; it mirrors each "_PointNR" value so
	/// amounts can be read without querying the material.
	/// </summary>
	private float[]    m_amounts;

	void Awake() {
		m_amounts	  = new float[SHADER_POINTS+1];
		m_delayLeft   = m_regenerationDelay;
		m_renderer    = gameObject.GetComponent<SpriteRenderer>();
		m_collider    = gameObject.GetComponent<Collider2D>();

		// Gives this renderer its own material instance, kept in m_material, so the SetFloat calls
		// below change only this shield.
		m_renderer.material = Instantiate(m_renderer.material);
		m_material          = m_renderer.material;
		m_battleSprite      = m_renderer.sprite;
		m_battleColor       = m_renderer.color;

		Flash(FLASH_AMOUNT);
	}

	public void SetSide(int side) {
		// The side maps straight to a physics layer: side 0 goes to layer 2 and side 1 goes to
		// layer 3.
		gameObject.layer = side + 2;
		m_side           = side;
	}

	public int side {
		get {
			return m_side;
		}
	}

	public void SetShieldStats(float health, float maxRegen, float regenSpeed, float regenDelay, int armor)
	{
		m_shieldStrength   = health;
		m_maxStrength      = m_shieldStrength;
		m_regeneration     = maxRegen;
		m_regenSpeed       = regenSpeed;
		m_regenerationDelay = regenDelay;
		m_armor			   = armor;
	}

	public override void TakeDamage(float dmg, bool armorFromDPS = false, float dps = 0, bool isLaser = false, bool isExplosive = false)
	{
		float multipliedDmg = dmg * BattleManager.Instance.dmgMultiplier;
		float multipliedDps = dps * BattleManager.Instance.dmgMultiplier;

		// Any hit, even one fully absorbed by armor, restarts the regeneration countdown.
		m_delayLeft        = m_regenerationDelay;
		// Example: dmg 10 with dmgMultiplier 1.5 gives 15, and armor 4 leaves 11; if explosive, 11
		// is then scaled by ExplosiveDmgMultiplier.
		float afterArmor   = Mathf.Max(0f, multipliedDmg - m_armor);
	
		if ( isExplosive ) {
			afterArmor *= m_explosiveDmgMultiplier;
		}
		
		m_shieldStrength  -= afterArmor;
		
		base.TakeDamage(afterArmor, armorFromDPS, multipliedDps, isLaser, isExplosive);
	
		// Once the shield is depleted, it is deactivated for good if the pool is empty, otherwise
		// it is only switched off to wait for regeneration.
		if ( m_shieldStrength <= 0 ) {
			if ( m_regeneration <= 0) {
				gameObject.SetActive(false);
			}
			else {
				ShieldActive(false);
			}
		}
	}

	void Update() {
		if ( ! m_battleStarted ) {
			// Before the battle this build look is reapplied every frame at 30% alpha, and the
			// shader is not updated.
			m_renderer.sprite   = m_buildSprite;
			m_renderer.material = m_buildMaterial;
			m_renderer.color    = new Color(1f, 1f, 1f, 0.3f);
		}
		else {
			UpdateShader();
		}

		// Regeneration needs all four conditions: battle started, strength below max, pool
		// remaining and power on.
		if (m_battleStarted && m_shieldStrength < m_maxStrength && m_regeneration > 0.0f && m_powered)	{
			if ( m_delayLeft > 0) {
				m_delayLeft -= Time.deltaTime;
			}
			else {
				// Per-frame gain is capped by the remaining pool; e.g. regenSpeed 5 and deltaTime
				// 0.1 give 0.5, but a pool of 0.3 allows only 0.3, leaving the pool at 0 so
				// regeneration stops.
				float regen = Mathf.Min(m_regeneration, m_regenSpeed * Time.deltaTime);
				m_shieldStrength += regen;
				m_regeneration -= regen;
				if ( m_shieldStrength > 0.0f ) {
					ShieldActive(true);
				}
			}
		}
	}

	void UpdateShader() {
		float usedPoints = 0.0f;
		if ( m_battleStarted ) {
			for ( int i=1; i <= SHADER_POINTS; i++ )	{
				float amount = GetShaderAmount(i);
				if ( amount > 0.0f ) {
					usedPoints += 1.0f;
				}
			}

			// The shader is never told fewer than one point, even when every point has faded.
			if ( usedPoints < 1.0f ) {
				usedPoints = 1.0f;
			}

			m_renderer.material.SetFloat("_PointsUsed", usedPoints);

			for ( int i=1; i <= SHADER_POINTS; i++ ) {
				float amount = GetShaderAmount(i);
				// An active shield fades each point by 1/m_shieldVisibleTime per second, and an
				// inactive one by 1 per second.
				if ( m_isActive ) {
					amount -= Time.deltaTime / m_shieldVisibleTime;
				}
				else {
					amount -= Time.deltaTime;
				}
				
				amount = Mathf.Max(0.0f, amount);
				
				SetShaderAmount(i, amount);
			}
		}
	}

	public void Flash(float amount = FLASH_AMOUNT) {
		m_renderer.material.SetFloat("_PointsUsed", SHADER_POINTS);
		for ( int i=1; i <= SHADER_POINTS; i++ ) {
			// Spreads the points across the edge midpoints of 0..1 space: i=1 → (0.5,1), i=2 →
			// (0,0.5), i=3 → (0.5,0), i=4 → (1,0.5).
			float rad = i * Mathf.PI * 0.5f;
			Vector2 pos = new Vector2( (1f + Mathf.Cos(rad))*0.5f, (1f + Mathf.Sin(rad))*0.5f);
			SetShaderPosition(i, pos);
			SetShaderAmount(i, amount);
		}
	}

	public void ShieldActive(bool value) {
		if ( m_isActive == value ) {
			return;
		}

		// Negative strength forces the shield off even when asked to turn on; the collider follows
		// the state so a down shield cannot be hit.
		if ( m_shieldStrength < 0 ) {
			value = false;
		}

		m_isActive = value;
		m_collider.enabled = value;
	}

	public bool powered {
		get {
			return m_powered;
		}
		set {
			m_powered = value;
		}
	}

	public void FlashPosition(Vector2 pos) {
		// Converts the world hit point to local space and shifts it by 0.5 so a local range of
		// -0.5..0.5 becomes the shader's 0..1, then clamps it.
		pos = transform.InverseTransformPoint(pos);
		pos.x += 0.5f;
		pos.y += 0.5f;

		pos.x = Mathf.Clamp(pos.x, 0f, 1f);
		pos.y = Mathf.Clamp(pos.y, 0f, 1f);
	
		SetShaderPosition(m_sliderIndex, pos);
		SetShaderAmount(m_sliderIndex, HIT_FLASH_AMOUNT);
		
		m_sliderIndex++;
		// Hits use slots 1..4 in turn, so a fifth hit overwrites slot 1.
		m_sliderIndex = m_sliderIndex > SHADER_POINTS ? 1 : m_sliderIndex;
	}

	float GetShaderAmount(int i) {
		return m_amounts[i];
	}

	Vector2 GetShaderPosition(int i) {
		float x = m_material.GetFloat("_Point" + i + "X");
		float y = m_material.GetFloat("_Point" + i + "Y");
		return new Vector2(x, y);
	}

	void SetShaderAmount(int i, float r) {
		m_amounts[i]   = r;
		m_material.SetFloat("_Point" + i + "R", r);
	}

	void SetShaderPosition(int i, Vector2 pos) {
		m_material.SetFloat("_Point" + i + "X", pos.x);
		m_material.SetFloat("_Point" + i + "Y", pos.y);
	}

	public void StartBattle() {
		m_battleStarted        = true;
		m_renderer.sprite      = m_battleSprite;
		// Restores the look captured in Awake; Flash(0) clears every point so the shield starts
		// the battle unlit.
		m_renderer.material    = m_material;
		m_renderer.color       = m_battleColor;
		Flash(0);
	}

	public float health {
		get {
			return m_shieldStrength;
		}
	}

	public float ExplosiveDmgMultiplier {
		get {
			return m_explosiveDmgMultiplier;
		}
		set {
			m_explosiveDmgMultiplier = value;
		}
	}

	public int armor {
		get {
			return m_armor;
		}
	}
}

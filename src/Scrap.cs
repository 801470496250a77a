/*
 * Debris that can be shot: it holds hit points and a lifetime and deactivates itself when either
 * runs out. Damage it takes is scaled by the battle manager's global multiplier. Callers set its
 * hp, lifetime, layer, sprite and an initial impulse.
 */
using UnityEngine;
using ShipBuilding.Projectiles;

public class Scrap : Projectile
{
    float m_maxHealth;
    float m_hp;
    float m_lifetime;
    [SerializeField]
    SpriteRenderer m_renderer;
    [SerializeField]
    Rigidbody2D m_rigidbody;

    public void SetHp(float hp)
    {
        m_maxHealth = hp;
        m_hp = hp;
    }

    public void SetLifeTime(float f)
    {
        m_lifetime = f;
    }

    void Update()
    {
        // A lifetime of zero or less deactivates the object on its first Update; it is only
        // deactivated, not destroyed.
        m_lifetime -= Time.deltaTime;
        if (m_lifetime <= 0.0f)
        {
            gameObject.SetActive(false);
        }
    }

    public void SetLayer(int layer)
    {
        gameObject.layer = layer;
    }

    public void SetSprite(Sprite s)
    {
        m_renderer.sprite = s;
    }

    public void TakeDamage(float dmg)
    {
        // For example, 10 damage with a multiplier of 1.5 removes 15 hp.
        float finalDamage = dmg * BattleManager.Instance.dmgMultiplier;
        m_hp -= finalDamage;
        if (m_hp <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void AddForce(Vector2 force)
    {
        // The force is applied in the body's local frame, so it follows the scrap's rotation, and
        // Impulse changes the velocity at once.
        m_rigidbody.AddRelativeForce(force, ForceMode2D.Impulse);
    }
}

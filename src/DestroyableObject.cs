/*
 * Base type for anything that can be damaged; TakeDamage does nothing here, so subclasses override
 * it.
 */
using UnityEngine;

public class DestroyableObject : MonoBehaviour
{
    public virtual void TakeDamage(float dmg, bool armorFromDPS = false, float dps = 0, bool isLaser = false, bool isExplosive = false)
    {
    }
}

/*
 * A drifting mine that spins and slides with a random rate and velocity chosen on enable. It slows
 * each frame, pushes away from mines it overlaps, and explodes when its alive time runs out. Hits
 * on ships, shields and scrap go through the base trigger handler.
 */
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    public class Mine : ExplodingProjectile
    {
        float m_angle;
        float m_rotationSpeed;
        Vector2 m_velocity;

        void OnEnable()
        {
            m_rotationSpeed = Random.Range(-25f, 25f);
            m_velocity = new Vector2(Random.Range(-6f, 6f), Random.Range(-6f, 6f));
        }

        void Update()
        {
            transform.rotation = Quaternion.Euler(0, 0, m_angle);
            m_angle += Time.deltaTime * m_rotationSpeed;
            // Translate works in local space by default, so as the mine spins its velocity turns
            // with it and the path curves.
            transform.Translate(m_velocity * Time.deltaTime);
            // The damping is per frame, so it depends on frame rate: at 60 fps the speed falls to
            // about 30% after one second (0.98^60 ≈ 0.30).
            m_velocity *= 0.98f;
            m_aliveTime -= Time.deltaTime;
            if (m_aliveTime < 0)
            {
                Explode();
            }
        }

        void OnTriggerStay2D(Collider2D coll)
        {
            var s = coll.gameObject.GetComponent<Mine>();
            if (s)
            {
                // Each frame of overlap adds a unit push away from the other mine. Mines at
                // exactly the same position get a zero vector.
                m_velocity += (Vector2)(transform.position - s.transform.position).normalized;
            }
        }
    }
}

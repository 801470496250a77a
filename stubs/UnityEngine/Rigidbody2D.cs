// Stands in for the engine's 2D physics: a rigid body moved by forces, torque and velocity.
namespace UnityEngine
{
	public enum ForceMode2D
	{
		Force,
		Impulse
	}

	public class Rigidbody2D : Component
	{
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public Vector2 velocity;
		public float angularVelocity;
		public bool isKinematic;

		Vector2 m_impulse;
		float m_angularImpulse;

		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}

		public float rotation
		{
			get => transform.rotation.eulerAngles.z;
			set => transform.rotation = Quaternion.Euler(0f, 0f, value);
		}

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			m_impulse += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
		}

		public void AddRelativeForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			AddForce(transform.rotation * (Vector3)force, mode);
		}

		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
		{
			m_angularImpulse += mode == ForceMode2D.Impulse ? torque : torque * Time.fixedDeltaTime;
		}

		public void AddForceAtPosition(Vector2 force, Vector2 point, ForceMode2D mode = ForceMode2D.Force)
		{
			Vector2 r = point - position;
			AddForce(force, mode);
			AddTorque(r.x * force.y - r.y * force.x, mode);
		}

		// Moment of inertia from the body's own collider: mean squared corner distance / 3 (a box), plus r²/2 (a disc).
		float Inertia()
		{
			Collider2D c = GetComponent<Collider2D>();
			if (c == null)
			{
				return mass;
			}
			Vector2[] points = c.WorldPoints();
			float sum = 0f;
			foreach (Vector2 p in points)
			{
				sum += (p - position).sqrMagnitude;
			}
			float r = c.WorldRadius();
			return mass * (sum / points.Length / 3f + r * r / 2f);
		}

		/// <summary>
		/// No gravity is applied here and colliders never push the body back, unlike Unity, where a
		/// dynamic body also falls under Physics2D.gravity times its gravityScale.
		/// </summary>
		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				velocity = (velocity + m_impulse / mass) / (1f + dt * drag);
				if (m_angularImpulse != 0f)
				{
					angularVelocity += m_angularImpulse / Inertia() * Mathf.Rad2Deg;
				}
				angularVelocity /= 1f + dt * angularDrag;
			}
			m_impulse = Vector2.zero;
			m_angularImpulse = 0f;
			position += velocity * dt;
			if (angularVelocity != 0f)
			{
				rotation += angularVelocity * dt;
			}
		}
	}
}

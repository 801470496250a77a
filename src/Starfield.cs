/*
 * Draws a parallax star field as particles placed by code that follow the main camera. Start
 * scatters the stars over the square from -40 to 40 at a fixed depth. Each Update moves this
 * object to the camera's x and y and shifts every star against the camera's motion, scaled by star
 * size. Stars outside the square are respawned on a random edge.
 */
using System.Collections.Generic;
using UnityEngine;

public class Starfield : MonoBehaviour {

	private const float STAR_DEPTH = 20.0f;
	[SerializeField]
	private int m_starCount = 250;
	[SerializeField]
	private float m_starMaxSize, m_starMinSize;
	[SerializeField]
	private bool m_rotate;

	[SerializeField]
	private float m_movementMultiplier = 4.0f;


	[SerializeField]
	private List<Color> m_starColors = new List<Color>();

	ParticleSystem.Particle[] m_points;
	Rect m_rect;
	Vector3 m_oldCamPos;
	float m_oldCamSize;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		m_rect = new Rect(-40, -40, 80, 80);
		CreateStars ();
	}

	void CreateStars()
	{
		m_points = new ParticleSystem.Particle[m_starCount];
		for (int i = 0; i < m_starCount; i++) {
			m_points [i].position = new Vector3 (
				m_rect.x + m_rect.width * Random.value,
				m_rect.y + m_rect.height * Random.value,
				STAR_DEPTH
			);
			m_points [i].lifetime = 1000;
			m_points [i].startLifetime = 1000;
			m_points [i].size = Random.Range (m_starMinSize, m_starMaxSize);
			m_points [i].color = m_starColors[Random.Range(0, m_starColors.Count)];
			if (m_rotate)
			{
				m_points [i].rotation = Random.Range (-180f, 180f);
			}
		}

		GetComponent<ParticleSystem> ().SetParticles (m_points, m_points.Length);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		Vector3 camPos = Camera.main.transform.position;
		camPos.z = 0;
		transform.position = camPos;
		// This is the camera's movement since the last frame times m_movementMultiplier. On the
		// first frame it is measured from the zero vector.
		Vector3 offset = (camPos - m_oldCamPos) * m_movementMultiplier;
		m_oldCamPos = camPos;
		offset.z = 0;

		for (int i = 0; i < m_starCount; i++)
		{
			Vector3 point = m_points[i].position;
			if (m_rect.Contains (point) == false)
			{
				point.x = Random.Range(m_rect.x, m_rect.x + m_rect.width);
				point.y = Random.Range(m_rect.y, m_rect.y + m_rect.height);
				if (Random.value > 0.5f)
				{
					// One random coordinate is kept and the other is pinned to an edge, giving for
					// example x = 40 with y anywhere in -40..40.
					point.x = Random.value > 0.5 ? m_rect.x : m_rect.x + m_rect.width;
				}
				else
				{
					point.y = Random.value > 0.5 ? m_rect.y : m_rect.y + m_rect.height;
				}
				m_points [i].position = point;
			}
			// A star at maximum size moves by the full offset, and a half-size star by half, so
			// larger stars drift faster.
			m_points [i].position -= offset * (m_points[i].size/m_starMaxSize);
		}

		GetComponent<ParticleSystem> ().SetParticles (m_points, m_points.Length);
	}
}

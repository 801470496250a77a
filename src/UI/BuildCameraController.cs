/*
 * Moves the shipyard camera with horizontal swipes along a row of slots. Callers supply three
 * parallel lists: ascending interpolation steps within 0..1, one per slot, plus the camera size
 * and position for each step. While the button is held, the swipe offsets m_current and MoveTo
 * interpolates between neighbouring entries. On release, a swipe longer than m_swipeDistance pages
 * through ShipyardUI, and a shorter nonzero one snaps back to the current slot.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

namespace UI
{
	// Swipes the shipyard camera along the row of slots (yard and buy views), interpolating each slot's position and size.
	public class BuildCameraController : NonPersistentSingleton<BuildCameraController>
	{
		// Part of the screen's width a swipe must cover to page to the next slot.
		[SerializeField]
		private float m_swipeDistance = 0.15f;

		private List<float> m_steps = new List<float>();
		private List<float> m_sizes = new List<float>();
		private List<Vector3> m_positions = new List<Vector3>();
		private float m_current;
		private bool m_isSwiping;
		private float m_swipeStartX;

		public void SetInterpolationSteps(List<float> steps)
		{
			m_steps = steps;
		}

		public void SetCameraSizes(List<float> sizes)
		{
			m_sizes = sizes;
		}

		public void SetPositions(List<Vector3> positions)
		{
			m_positions = positions;
		}

		public void SetPosition(int slot)
		{
			m_current = m_steps[Mathf.Clamp(slot, 0, m_steps.Count - 1)];
		}

		public void Enable()
		{
			enabled = true;
		}

		public void Disable()
		{
			enabled = false;
			m_isSwiping = false;
		}

		private void Update()
		{
			ShipyardUI yard = NonPersistentSingleton<ShipyardUI>.Instance;
			// A swipe needs at least two steps, because MoveTo always reads entry i + 1.
			if (Input.GetMouseButtonDown(0) && !yard.swipeDisabled && m_steps.Count > 1)
			{
				m_isSwiping = true;
				m_swipeStartX = Input.mousePosition.x;
			}
			if (!m_isSwiping)
			{
				return;
			}
			float swipe = (Input.mousePosition.x - m_swipeStartX) / Screen.width;
			if (Input.GetMouseButton(0))
			{
				if (swipe != 0f)
				{
					HOTween.Kill(transform);
					HOTween.Kill(GetComponent<Camera>());
					// Swiping left advances: with 3 steps, m_current 0.5 and a swipe of -0.2
					// screen widths, t = 0.5 + 0.2 / 2 = 0.6.
					MoveTo(Mathf.Clamp01(m_current - swipe / (m_steps.Count - 1)));
				}
				return;
			}
			m_isSwiping = false;
			if (swipe < -m_swipeDistance)
			{
				yard.NextShip();
			}
			else if (swipe > m_swipeDistance)
			{
				yard.PreviousShip();
			}
			else if (swipe != 0f)
			{
				yard.ShowSlot(yard.CurrentSlot);
			}
		}

		private void MoveTo(float t)
		{
			int i = 0;
			// This finds the segment containing t, stopping at the last pair when t is past it.
			while (i < m_steps.Count - 2 && t > m_steps[i + 1])
			{
				i++;
			}
			// For example, steps [0, 0.5, 1] and t = 0.6 give i = 1 and f = (0.6 - 0.5) / 0.5 =
			// 0.2.
			float f = (t - m_steps[i]) / (m_steps[i + 1] - m_steps[i]);
			transform.position = m_positions[i] + (m_positions[i + 1] - m_positions[i]) * f;
			GetComponent<Camera>().orthographicSize = m_sizes[i] + (m_sizes[i + 1] - m_sizes[i]) * f;
		}
	}
}

/*
 * Draws a power balance as a red fill bar with an optional text label, and turns a rotation value
 * into the indicator's angle. UpdateMeter tweens the bar with HOTween and greys it when gain or
 * use is zero. It flashes the bar three times when use has changed since the last call and exceeds
 * gain.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class PowerMeter : NonPersistentSingleton<PowerMeter>
{
	private const float	MAX_FLASH_TIME = 0.3f;

	#region Variables
	[SerializeField]
	private Image			m_greenBar;
	[SerializeField]
	private Image			m_redBar;
	[SerializeField]
	private EaseType		m_easeType;
	[SerializeField]
	private float			m_tweenDuration;
	[SerializeField]
	private float			m_tweenDelay;
	[SerializeField]
	private Text			m_text;

	private bool			m_flashing;
	private float			m_oldUse;
	[SerializeField]
	private Image			m_indicator;
	#endregion



	#region Functions
	public void		UpdateMeter(float gain, float use, float percentage)
	{
		// An infinite percentage is drawn as full and NaN as empty. For example, 0.25 fills the
		// bar to 1 - 0.25 = 0.75, infinity gives 1 - 1 = 0, and NaN gives 1 - 0 = 1.
		bool warn = float.IsInfinity(percentage);
		percentage = warn || float.IsNaN(percentage) ? 0.0f : percentage;
		float original = percentage;
		if (warn == true)
			original = 1.0f;
		if (gain == 0.0f || use == 0.0f)
		{
			m_redBar.color = Color.gray;
			m_flashing = false;
		}
		else
		{
			// The flash needs use to differ from the previous call, so repeating the same values
			// does not flash again.
			if (gain < use && use != m_oldUse)
				m_flashing = true;
			else
				m_flashing = false;
			m_redBar.color = Color.red;
		}
		m_oldUse = use;
		HOTween.Kill(m_redBar);
		HOTween.To(m_redBar, m_tweenDuration, "fillAmount", Mathf.Clamp(1.0f - original, 0.0f, 1.0f), false, m_easeType, m_tweenDelay);
		if (m_flashing == true)
		{
			for (int i = 0; i < 3; ++i)
			{
				// Each flash fades alpha to 0.1 and back to 1 in 0.3 seconds per step. Flash i
				// starts at 0.6 * i plus the delay, so the three flashes run back to back over 1.8
				// seconds.
				HOTween.To(m_redBar, MAX_FLASH_TIME, "color", new Color(1.0f, 0.0f, 0.0f, 0.1f), false, m_easeType, MAX_FLASH_TIME * i * 2f + m_tweenDelay);
				HOTween.To(m_redBar, MAX_FLASH_TIME, "color", new Color(1.0f, 0.0f, 0.0f, 1.0f), false, m_easeType, MAX_FLASH_TIME * i * 2f + MAX_FLASH_TIME + m_tweenDelay);
			}
		}
		string debug = Mathf.Round(original * 100) + "% (" + use + "/" + gain + ")";
		if (m_text != null)
		{
			// The ratio text is shown only when both values are positive. Otherwise a positive
			// gain shows INF and anything else shows 0%.
			if (gain > 0.0f && use > 0.0f)
				m_text.text = debug;
			else
			{
				if (gain > 0.0f)
					m_text.text = "INF";
				else
					m_text.text = "0%";
			}
		}
	}

	public float	powerIndicatorRotation
	{
		set
		{
			// The incoming value is negated before it becomes the Z angle.
			m_indicator.transform.rotation = Quaternion.Euler(0f, 0f, -value);
		}
	}
	#endregion
}

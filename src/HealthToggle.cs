/*
 * Shows whether the health grid is visible. Start sets the highlight alpha to 0.6 or 0 from the
 * setting without animation. Toggle, when FirstTimeFlow allows it, ends the help scaling sequence
 * and flips the setting. It then tweens the alpha over 0.5 seconds and lets the tutorial try to
 * exit.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthToggle : MonoBehaviour
{
	[SerializeField]
	private Image m_toggleHighlight;

	private void Start()
	{
		if (Settings.Instance.isHealthGridVisible)
		{
			m_toggleHighlight.color = new Color(m_toggleHighlight.color.r, m_toggleHighlight.color.g, m_toggleHighlight.color.b, 0.6f);
		}
		else
		{
			m_toggleHighlight.color = new Color(m_toggleHighlight.color.r, m_toggleHighlight.color.g, m_toggleHighlight.color.b, 0f);
		}
	}

	public void Toggle()
	{
		if (BehaviourSingleton<FirstTimeFlow>.Instance.CanClickHealth)
		{
			// The RGB of the highlight is kept; only the target alpha changes.
			Color lastColor = m_toggleHighlight.color;
			NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();
			Settings.Instance.isHealthGridVisible = !Settings.Instance.isHealthGridVisible;

			if (Settings.Instance.isHealthGridVisible)
			{
				Holoville.HOTween.HOTween.To(m_toggleHighlight, 0.5f, "color", new Color(lastColor.r, lastColor.g, lastColor.b, 0.6f));
			}
			else
			{
				Holoville.HOTween.HOTween.To(m_toggleHighlight, 0.5f, "color", new Color(lastColor.r, lastColor.g, lastColor.b, 0f));
			}
			BehaviourSingleton<FirstTimeFlow>.Instance.TryExitHGTutorial();
		}
	}
}

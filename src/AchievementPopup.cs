/*
 * Shows a popup whose Text gets the title, run through Localizer.Instance.Convert, when Start
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

public class AchievementPopup : MonoBehaviour
{
	public string title;

	[SerializeField]
	private Text m_text;

	// Use this for initialization
	void Start ()
	{
		m_text.text = Localizer.Instance.Convert (title);
	}
		
	private void DestroyThis()
	{
		Destroy (gameObject);
	}
}

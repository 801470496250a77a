/*
 * Animates two portrait images to show which gender is chosen. The chosen portrait is brought to
 * the front and tinted white, and the other is dimmed to grey. Each portrait is tweened over one
 * second with DOTween to its serialized 'on' or 'off' scale and anchored position.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PortraitSelector : MonoBehaviour
{
	#region Variables
	[SerializeField]
	private Image		m_male;
	[SerializeField]
	private Image		m_female;
	[SerializeField]
	private Vector2		m_male_off_pos;
	[SerializeField]
	private Vector2		m_male_off_size;
	[SerializeField]
	private Vector2		m_male_on_pos;
	[SerializeField]
	private Vector2		m_male_on_size;
	[SerializeField]
	private Vector2		m_female_off_pos;
	[SerializeField]
	private Vector2		m_female_off_size;
	[SerializeField]
	private Vector2		m_female_on_pos;
	[SerializeField]
	private Vector2		m_female_on_size;
	#endregion



	#region Functions
	public void		Choose(PlayerData.Genders gender)
	{
		// Every value other than Male takes the female branch, not only Female.
		if (gender == PlayerData.Genders.Male)
		{
			// Moving the portrait to the last sibling draws it above the other one where they
			// overlap.
			m_male.transform.SetAsLastSibling();
			m_male.DOColor(Color.white, 1f);
			m_female.DOColor(new Color(0.3f, 0.3f, 0.3f, 1f), 1f);
			(m_male.transform as RectTransform).DOScale(m_male_on_size, 1f);
			(m_male.transform as RectTransform).DOAnchorPos(m_male_on_pos, 1f);
			(m_female.transform as RectTransform).DOScale(m_female_off_size, 1f);
			(m_female.transform as RectTransform).DOAnchorPos(m_female_off_pos, 1f);
		}
		else
		{
			m_female.transform.SetAsLastSibling();
			m_male.DOColor(new Color(0.3f, 0.3f, 0.3f, 1f), 1f);
			m_female.DOColor(Color.white, 1f);
			(m_male.transform as RectTransform).DOScale(m_male_off_size, 1f);
			(m_male.transform as RectTransform).DOAnchorPos(m_male_off_pos, 1f);
			(m_female.transform as RectTransform).DOScale(m_female_on_size, 1f);
			(m_female.transform as RectTransform).DOAnchorPos(m_female_on_pos, 1f);
		}
	}
	#endregion
}

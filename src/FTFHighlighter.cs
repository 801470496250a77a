/*
 * Plays first-time-flow highlight animations over menu buttons. On Start it reads the highlight
 * key from the FirstTimeFlow data. Known keys map to a highlight method or to a DoHighlight
 * trigger on the shipyard or tech tree animator; an empty or unknown key only resets the anchor.
 * The other Highlight methods move the highlight as the flow advances. Most re-anchor the overlay
 * to top-center before playing a state, while HighlightRightArrow anchors it to the middle of the
 * right edge.
 */
using UnityEngine;

public class FTFHighlighter : NonPersistentSingleton<FTFHighlighter>
{
	[SerializeField]
	private Animator m_animator;
	[SerializeField]
	private RectTransform m_transform;
	[SerializeField]
	private Animator m_acceptButtonAnimator;
	[SerializeField]
	private Animator m_shipYardAnimator;
	[SerializeField]
	private Animator m_techTreeAnimator;

	private void Start()
	{
		string highlight = BehaviourSingleton<FirstTimeFlow>.Instance.data.highlight;
		SetNormalAnchor();
		if (!string.IsNullOrEmpty(highlight))
		{
			if (highlight == "buyship")
			{
				HighlightBuyShip();
			}

			if (highlight == "buybutton")
			{
				HighlightBuyButton();
			}

			if (highlight == "battlebutton")
			{
				HighlightBattleButton();
			}

			if (highlight == "buildbutton")
			{
				HighlightBuildButton();
			}

			if (highlight == "shipyard")
			{
				m_shipYardAnimator.SetTrigger("DoHighlight");
			}

			if (highlight == "techtree")
			{
				m_techTreeAnimator.SetTrigger("DoHighlight");
			}
		}
	}

	/// <summary>
	/// Changes only the main overlay; the shipyard, tech tree and accept animators keep their
	/// current state.
	/// </summary>
	public void StopHighlight()
	{
		m_animator.Play("Empty");
	}

	public void HighlightBuyShip()
	{
		SetNormalAnchor();
		m_animator.Play("HighlightBuyShip");
	}

	public void HighlightBuyButton()
	{
		SetNormalAnchor();
		m_animator.Play("HighlightBuy");
	}

	public void HighlightBattleButton()
	{
		SetNormalAnchor();
		m_animator.Play("HighlightBattle");
	}

	public void HighlightBuildButton()
	{
		SetNormalAnchor();
		m_animator.Play("HighlightBuild");
	}

	/// <summary>
	/// Clears the overlay and moves the highlight onto the shipyard button, telling the tech tree
	/// button to leave its highlight.
	/// </summary>
	public void HighlightShipyardButton()
	{
		SetNormalAnchor();
		m_animator.Play("Empty");
		m_shipYardAnimator.SetTrigger("DoHighlight");
		m_techTreeAnimator.SetTrigger("ExitHighlight");
	}

	public void HighlightTechTreeButton()
	{
		SetNormalAnchor();
		m_animator.Play("HighlightResearch");
	}

	internal void HighlightTechUnlock()
	{
	}

	/// <summary>
	/// Returns all three animators to their default states, clearing every highlight this class
	/// drives except the accept button.
	/// </summary>
	internal void HighlightNothing()
	{
		SetNormalAnchor();
		m_animator.Play("Empty");
		m_techTreeAnimator.Play("New State");
		m_shipYardAnimator.Play("New State");
	}

	internal void HighlightBuySlot()
	{
		SetNormalAnchor();
		m_animator.Play("HighlightBuySlot");
	}

	/// <summary>
	/// Sets anchorMin and anchorMax to the same point, so the overlay is positioned relative to the
	/// top-center of its parent.
	/// </summary>
	private void SetNormalAnchor()
	{
		m_transform.anchorMin = new Vector2(0.5f, 1f);
		m_transform.anchorMax = new Vector2(0.5f, 1f);
	}

	internal void HighlightRightArrow()
	{
		m_transform.anchorMin = new Vector2(1f, 0.5f);
		m_transform.anchorMax = new Vector2(1f, 0.5f);
		m_animator.Play("HighlightRightArrow");
	}

	/// <summary>
	/// Touches only the accept button animator; the overlay and its anchor are left as they are.
	/// </summary>
	internal void HighlightBuildAccept()
	{
		m_acceptButtonAnimator.SetTrigger("DoHighlight");
	}
}

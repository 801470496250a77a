/*
 * Rebuilds the rows from ServerManager's leaderboard on each load event that arrives while the
 * view is enabled, and also whenever Setup is called.
 */
using UnityEngine;
using UnityEngine.UI;

// The social screen's rating leaderboard: one row per player the server ranks, best first.
public class Leaderboard : MonoBehaviour
{
	[SerializeField]
	private GameObject m_rowTemplate;
	[SerializeField]
	private RectTransform m_rowsContainer;

	private void OnEnable()
	{
		EventManager.Attach<ServerManager.LeaderboardLoadedEvent>(OnLeaderboardLoaded);
	}

	private void OnDisable()
	{
		EventManager.Detach<ServerManager.LeaderboardLoadedEvent>(OnLeaderboardLoaded);
	}

	private void OnLeaderboardLoaded(ServerManager.LeaderboardLoadedEvent e)
	{
		Setup();
	}

	public void Setup()
	{
		// Destroy is deferred to the end of the frame, so the old rows are still children of the
		// container while the new rows are added.
		foreach (Transform child in m_rowsContainer)
		{
			Destroy(child.gameObject);
		}
		// The template stays hidden. Each clone is parented without keeping its world position,
		// and only then switched on.
		m_rowTemplate.SetActive(false);
		if (ServerManager.Instance.leaderboard == null)
		{
			return;
		}
		foreach (FriendData data in ServerManager.Instance.leaderboard)
		{
			GameObject row = Instantiate(m_rowTemplate);
			row.transform.FindChild("Rating").GetComponent<Text>().text = data.rating.ToString();
			row.transform.FindChild("Name").GetComponent<Text>().text = data.nickname;
			row.transform.SetParent(m_rowsContainer, false);
			row.SetActive(true);
		}
		// Height is the row count times the template's height, with no spacing. For example, 10
		// rows of 40 units make 400.
		float height = ServerManager.Instance.leaderboard.Count * ((RectTransform)m_rowTemplate.transform).sizeDelta.y;
		m_rowsContainer.sizeDelta = new Vector2(m_rowsContainer.sizeDelta.x, height);
	}
}

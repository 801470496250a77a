/*
 * Builds a friends leaderboard ordered by rating. Setup clears the container. With server friend
 * data, it adds the player to a copy of the list, sorts it, and creates one row per entry plus an
 * invite row. Without data, it shows a Facebook connect row when not logged in. ConnectToFB
 * toggles login: it logs out of Facebook and the server, or subscribes to the login event and
 * rebuilds the list on success.
 */
using UnityEngine;
using Utils;
using System.Collections.Generic;
using System.Linq;

public class FriendsList : MonoBehaviour 
{

	[SerializeField]
	private GameObject m_friendTemplate;
	[SerializeField]
	private GameObject m_youTemplate;
	[SerializeField]
	private GameObject m_fbConnect;
	[SerializeField]
	private GameObject m_inviteMore;
	[SerializeField]
	private RectTransform m_friendsContainer;


	public void Setup()
	{
		//Show no fb data area if there is no data
		
		foreach(Transform child in m_friendsContainer)
		{
			Destroy(child.gameObject);
		}

		if(ServerManager.Instance.friendData != null)
		{

			// ToList builds a new list, so inserting the player row leaves the server's friendData
			// unchanged.
			List<FriendData> sorted = ServerManager.Instance.friendData.Clone().ToList();
			sorted.Insert(0, new FriendData(PlayerData.nickname, PlayerData.rating));

			sorted.Sort(RatingSort);
			foreach(FriendData data in sorted)
			{
				// The player's row is matched by nickname, so any entry with that nickname gets
				// the player template.
				GameObject friendRow = Instantiate(data.nickname.Equals(PlayerData.nickname)? m_youTemplate : m_friendTemplate);
				friendRow.transform.FindChild("Rating").GetComponent<UnityEngine.UI.Text>().text = data.rating.ToString();
				friendRow.transform.FindChild("Name").GetComponent<UnityEngine.UI.Text>().text = data.nickname;
				friendRow.transform.SetParent(m_friendsContainer, false);
				
				friendRow.gameObject.SetActive(true);
			}

			GameObject inviteMoreRow = Instantiate(m_inviteMore);
			inviteMoreRow.transform.SetParent(m_friendsContainer, false);
			inviteMoreRow.gameObject.SetActive(true);
			
			// Friends plus the player row; the invite row is not counted. Example: 4 friends at a
			// row height of 60 give 5 × 60 = 300.
			int rowCount = ServerManager.Instance.friendData.Count + 1;
			float maxHeight = rowCount * ((RectTransform)m_friendTemplate.transform).sizeDelta.y;
			m_friendsContainer.sizeDelta = new Vector2(m_friendsContainer.sizeDelta.x, maxHeight);
		}
		else
		{
			DebugWrapper.Log("ServerManager.Instance.friendData: NULL");
			GameObject fbConnectRow = Instantiate(m_fbConnect);
			fbConnectRow.transform.SetParent(m_friendsContainer, false);
			if(!Facebook.Unity.FB.IsLoggedIn)
				fbConnectRow.gameObject.SetActive(true);
			
			float maxHeight = ((RectTransform)m_friendTemplate.transform).sizeDelta.y;
			m_friendsContainer.sizeDelta = new Vector2(m_friendsContainer.sizeDelta.x, maxHeight);
		}
		
		// Templates are hidden after use; each clone was activated explicitly.
		m_friendTemplate.gameObject.SetActive(false);
		m_youTemplate.gameObject.SetActive(false);

	}

	/// <summary>
	/// Higher rating sorts first; equal ratings return 0 and keep no set order.
	/// </summary>
	private int RatingSort(FriendData x, FriendData y)
	{
		if(x.rating > y.rating)		
			return -1;
		return x.rating < y.rating ? 1 : 0;
	}

	public void ConnectToFB()
	{
		if(Facebook.Unity.FB.IsLoggedIn)
		{
			Facebook.Unity.FB.LogOut();
			ServerManager.Instance.Logout();
		}
		else
		{
			
			// Subscribing before the login call ensures the result event is received; OnFBLogin
			// removes the subscription.
			EventManager.Attach<ServerManager.FBLoginEvent>(OnFBLogin);
			ServerManager.Instance.FacebookLogin();
		}
	}

	private void OnFBLogin(ServerManager.FBLoginEvent e)
	{
		EventManager.Detach<ServerManager.FBLoginEvent>(OnFBLogin);
		
		if(e.success)
		{
			Setup();
			AnalyticsManager.Instance.TrackFacebookLogin("Social");
		}
	}
}

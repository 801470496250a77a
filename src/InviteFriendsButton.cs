/*
 * Button handler that forwards to the server manager's Facebook friend invite.
 */
using UnityEngine;
using Utils;

public class InviteFriendsButton : MonoBehaviour 
{
	public void InviteFBFriends()
	{
		ServerManager.Instance.InviteFacebookFriends();
	}
}

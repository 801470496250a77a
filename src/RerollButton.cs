/*
 * Button handlers that forward reroll and start-battle requests to the RerollManager singleton.
 */
using UnityEngine;

public class RerollButton : MonoBehaviour
{
	#region Functions
	public void		Reroll()
	{
		NonPersistentSingleton<RerollManager>.Instance.Reroll(false, false);
	}

	public void		Fight()
	{
		NonPersistentSingleton<RerollManager>.Instance.StartBattle();
	}
	#endregion
}

/*
 * Hides the forfeit button through the tutorial up to Battle5; pressing it forfeits the battle and
 * disables the button against repeats.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForfeitButton : MonoBehaviour
{
	private void Awake()
	{
		if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() <= FirstTimeFlow.FlowState.Battle5)
		{	
			gameObject.SetActive(false);
		}
	}

	public void Forfeit()
	{
		BehaviourSingleton<BattleManager>.Instance.Forfeit();
		GetComponent<Button>().interactable = false;
    }
}

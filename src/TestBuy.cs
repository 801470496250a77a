/*
 * Button hook that asks the Biller singleton to buy the product id "test".
 */
using UnityEngine;

public class TestBuy : MonoBehaviour 
{
	public void BuyTest()
    {
        BehaviourSingleton<Biller>.Instance.BuyItem("test");
    }
}

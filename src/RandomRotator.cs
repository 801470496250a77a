using UnityEngine;

public class RandomRotator : MonoBehaviour {
	// Use this for initialization
	void Start ()
	{
	    gameObject.transform.eulerAngles = new Vector3(0, 0, Random.Range(0, 360)); ;
	}
}

/*
 * Clears all stored PlayerPrefs and saves them as soon as it awakens.
 */
using UnityEngine;

public class ResetPlayerPrefs : MonoBehaviour {

	void Awake () {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
	}
	
	void Update () {
	
	}
}

/*
 * Counts the delay down by each frame's deltaTime in a coroutine, sends the event once it drops
 * below zero, then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;

public class DelayedEventSender : MonoBehaviour 
{
    public EventManager.IEvent evnt;
    public float delay;

	void Start () 
    {
        StartCoroutine(SendEventCoroutine());	
	}

    IEnumerator SendEventCoroutine()
    {
        while(true)
        {
            delay -= Time.deltaTime;

            // Strictly below zero, so a delay of exactly 0 still needs a frame with nonzero
            // deltaTime.
            if(delay < 0)
            {
                EventManager.Send(evnt);
                Destroy(gameObject);
                break;
            }

            yield return new WaitForEndOfFrame();
        }
    }
}

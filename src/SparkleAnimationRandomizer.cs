/*
 * Gives each sparkle's Animator a random speed between 0.8 and 1.2 at start, so copies play out of
 * step.
 */
using UnityEngine;

public class SparkleAnimationRandomizer : MonoBehaviour 
{
	void Start () 
    {
        GetComponent<Animator>().speed = UnityEngine.Random.Range(0.8f, 1.2f);
	}
}

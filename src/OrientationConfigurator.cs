/*
 * At startup, allows automatic rotation only between the two portrait orientations, then turns
 * auto-rotation on.
 */
using UnityEngine;

public class OrientationConfigurator : MonoBehaviour
{
	private void Start ()
    {
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;

        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;

        Screen.orientation = ScreenOrientation.AutoRotation;
    }
}

/*
 * Each frame, matches this object's position and its Camera's orthographic size to another camera.
 */
using UnityEngine;

public class CopyCamera : MonoBehaviour 
{
    [SerializeField]
    private Camera m_cameraToCopy;

	void Update () 
    {
        transform.position = m_cameraToCopy.transform.position;
        GetComponent<Camera>().orthographicSize = m_cameraToCopy.orthographicSize;
	}
}

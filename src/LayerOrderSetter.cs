/*
 * Applies the serialized sorting order to this object's Renderer at Start.
 */
using UnityEngine;

public class LayerOrderSetter : MonoBehaviour {
    [SerializeField] private int m_layer = 0;

	// Use this for initialization
	void Start () {
	    GetComponent<Renderer>().sortingOrder = m_layer;
	}
}

/*
 * Moves the attached particle system's renderer onto the "particle" sorting layer when it starts.
 */
using UnityEngine;

namespace UI {
[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemUI : MonoBehaviour {
    // Use this for initialization
    void Start() {
        GetComponent<Renderer>().sortingLayerName = "particle";
    }
}
}

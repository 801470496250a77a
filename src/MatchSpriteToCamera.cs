/*
 * Scales the sprite every frame so that its longer side, which is measured once in Start, spans
 * the main camera's full orthographic view height.
 */
using UnityEngine;

public class MatchSpriteToCamera : MonoBehaviour
{
    private float m_size;

    void Start() {
        var r = this.GetComponent<SpriteRenderer>();
        var sz = r.sprite.bounds.size;
        // The longer side of the sprite's bounds is used so that the sprite fits the view height
        // whatever its aspect ratio.
        m_size = sz.x > sz.y ? sz.x : sz.y;
    }
    void Update() {
        var cam = Camera.main;
        var sz = cam.orthographicSize;
        // orthographicSize is half the view height, so the scale is the view height divided by the
        // sprite size. For example, size 5 and a 2-unit sprite give 5 / 2 * 2 = 5.
        var s = sz / m_size * 2;
        this.transform.localScale = new Vector3(s, s, 1);        
    }
}

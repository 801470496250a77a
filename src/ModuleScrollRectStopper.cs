/*
 * Stops the parent ScrollRect while a module is being dragged and eases the content back to a
 * saved position. While no drag is active, scrolling is turned back on unless the first-time flow
 * forces a tap on module info.
 */
using UnityEngine;
using UI;
using UnityEngine.UI;
using Holoville.HOTween;

public class ModuleScrollRectStopper : MonoBehaviour {
    bool m_lastDrag;
    Vector3 m_keepPos;
    void Update() {
        // Fires only on the frame the drag starts, because m_lastDrag still holds the previous
        // frame's value.
        if(ModuleUIHandler.Instance.IsDraggingModule && ModuleUIHandler.Instance.IsDraggingModule != m_lastDrag) {
            GetComponentInParent<ScrollRect>().enabled = false;
            HOTween.To(transform, 0.5f, "localPosition", m_keepPos);
        }
        m_lastDrag = ModuleUIHandler.Instance.IsDraggingModule;
        if(!ModuleUIHandler.Instance.IsDraggingModule) {
            GetComponentInParent<ScrollRect>().enabled = !BehaviourSingleton<FirstTimeFlow>.Instance.data.forceModuleInfoTap;
        }
	}

    /// <summary>
    /// Must run on the button press before the drag begins so the tween has a target; y is zeroed
    /// so only x is kept.
    /// </summary>
    public void ModuleButtonDown() {
        m_keepPos = transform.localPosition;
        m_keepPos.y = 0;
    }
}

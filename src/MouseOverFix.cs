/*
 * Reports whether the pointer is over any UI element by raycasting every EventSystem raycaster at
 * the mouse position each time isOver is read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
public class MouseOverFix : NonPersistentSingleton<MouseOverFix> {
    public bool isOver {
        get {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            // A hit on any object counts, whatever it is; nothing is cached between reads.
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Count > 0;
        }
    }
}

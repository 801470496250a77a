using UnityEngine;
using UI.Popup;
using UnityEngine.UI;

namespace UI.Popup
{
    /// <summary>
    /// Base popup for any popup.
    /// </summary>
    public class Popup : MonoBehaviour
    {
        private bool m_isQueued = false;

        /// <summary>
        /// Called when closing popup. Shows next popup in queue
        /// </summary>
        public virtual void Close()
        {
            // Tell manager that this popup was closed so popupManager can show next popup
            if(m_isQueued)
                BehaviourSingleton<PopupManager>.Instance.QueueClose(this);

            Destroy(gameObject);
        }

        /// <summary>
        /// True when popup is part of a queue of popups.         
        /// </summary>
        public bool isQueued
        {
            set
            {
                m_isQueued = value;
            }
        }
    }
}

using System;
using UnityEngine;
using UI.Popup;

namespace UI.Popup
{
    /// <summary>
    /// Popup that shows when not enough soft is used
    /// </summary>
    public class NotEnoughSoftPopup : Popup
    {
        [SerializeField]
        private UnityEngine.UI.Text m_softText;
        [SerializeField]
        private UnityEngine.UI.Text m_hardText;

        /// <summary>
        /// Runs when buy button is clicked
        /// </summary>
        public System.Action callback;

        /// <summary>
        /// Sets soft and hard amounts to required price
        /// </summary>
        /// <param name="soft"></param>
        /// <param name="hard"></param>
        public void SetAmounts(long soft, long hard)
        {          
            m_softText.text = soft.ToString();
            m_hardText.text = hard.ToString();
        }

        /// <summary>
        /// Closes popup
        /// Runs the callback
        /// </summary>
        public void AcceptAndUseHard()
        {          
            Close();
            callback();            
        }
    }
}

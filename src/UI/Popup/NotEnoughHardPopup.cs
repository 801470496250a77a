using UnityEngine;
using UI.Popup;
using UnityEngine.UI;

namespace UI.Popup
{
    /// <summary>
    /// Popup that shows when not enough hard is used
    /// </summary>
    public class NotEnoughHardPopup : Popup
    {       
        /// <summary>
        /// Closes popup
        /// Should be called from button
        /// </summary>
        public void CloseAndShowShop()
        {
            Close();
            BehaviourSingleton<PopupManager>.Instance.ShowShop();
        }
    }
}

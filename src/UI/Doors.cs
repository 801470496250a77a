/*
 * Drives a door transition. Every close entry point stores an optional scene or callback. If the
 * doors are open, it starts the DoorsClose animation and shows a random localized tip. If they are
 * already closed, it calls OnClose at once. OnClose marks the doors closed, starts any stored
 * scene load and runs any stored callback. Open reverses this with DoorsOpen or OnOpen. After a
 * scene change, TryToOpenSlot hands over a slot number once.
 */
using System.Collections;
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;
using Utils.Localization;

namespace UI
{
    public class Doors : BehaviourSingleton<Doors>
    {
        [SerializeField]
        private List<string> m_tips;

        /// <summary>
        /// The doors start open; m_isOpen changes only through OnOpen and OnClose.
        /// </summary>
        private bool m_isOpen = true;
        private string m_newScene;
        [SerializeField]
        private Animator m_animator;
        
        /// <summary>
        /// Set by every close call and cleared only by Open, so repeated closes during one closing
        /// keep the first tip.
        /// </summary>
        bool m_isClosing;
        System.Action m_callback;
        [SerializeField]
        private UnityEngine.UI.Text m_text;

        private bool m_shuffleToSlot;
        private int m_slotToShuffle;

        public class SceneChangedEvent : EventManager.IEvent { public string scene; }
        
        public bool IsOpen()
        {
            return m_isOpen;
        }
        
        public void CloseChangeAndOpenSlot(string scene, int slot)
        {
            DebugWrapper.Log("close");
            m_callback = null;
            m_newScene = scene;
            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    // Random.Range with ints excludes the upper bound; with 4 tips the index is 0
                    // to 3.
                    m_text.text = Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                // When already closed no animation plays, so the stored scene change happens
                // immediately.
                OnClose();
            }

            m_isClosing = true;

            // Only this method sets the flag. The other close methods leave a pending slot in
            // place until TryToOpenSlot reads it.
            m_shuffleToSlot = true;
            m_slotToShuffle = slot;
        }

        public void CloseAndChangeScene(string scene)
        {
            DebugWrapper.Log("close");
            m_callback = null;
            m_newScene = scene;
            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }

        public void CloseWithCallback(System.Action callback)
        {
            DebugWrapper.Log("close");
            m_callback = callback;
            m_newScene = string.Empty;
            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }

        public void Open()
        {
            m_isClosing = false;
            DebugWrapper.Log("Doors open");
            if (m_isOpen)
            {
                OnOpen();
            }
            else
            {
                m_animator.Play("DoorsOpen");
            }
        }

        public void OnOpen()
        {
            m_isOpen = true;
        }

        public void OnClose()
        {
            PopupManager.Instance.HideLoadPopup();
            m_isOpen = false;
            
            // The scene is cleared once its load starts, so a later OnClose does not load it
            // again. The callback runs right after the load begins, not after it finishes.
            if (!string.IsNullOrEmpty(m_newScene))
            {
                DebugWrapper.Log("change scene to " + m_newScene);
                StartCoroutine(ChangeSceneRoutine(m_newScene));
                m_newScene = string.Empty;
            }
            
            // The callback is not cleared here; each close method replaces it, setting it to null
            // or to a new action.
            if (m_callback != null)
            {
                m_callback();
            }
        }

        private IEnumerator ChangeSceneRoutine(string scene)
        {
            // SceneChangedEvent is sent only after the asynchronous load completes.
            yield return Application.LoadLevelAsync(scene);
            EventManager.Send(new SceneChangedEvent() { scene = scene });
        }

        /// <summary>
        /// One-shot: the first call after CloseChangeAndOpenSlot returns the stored slot, and every
        /// later call returns -1 until it is set again.
        /// </summary>
        public int TryToOpenSlot()
        {
            if (m_shuffleToSlot)
            {
                m_shuffleToSlot = false;
                return m_slotToShuffle;
            }
            else
            {
                return -1;
            }
        }

        internal void Close()
        {
            DebugWrapper.Log("Doors close");
            m_callback = null;
            m_newScene = string.Empty;
            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }

                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }
    }
}

/*
 * Treats a Text's authored content as a localization id and replaces it with the translation on
 * enable and whenever a LocalizeTextsEvent is sent while enabled.
 */
using System;
using UnityEngine;
using Data;
using UnityEngine.UI;
using Utils;
using Utils.Localization;

namespace Utils.Localization
{
    public class TextLocalizer : MonoBehaviour
    {
        private string stringId;
        private Text textComponent;

        void Awake()
        {
            textComponent = GetComponent<Text>();
            // Captured once in Awake, before any translation overwrites the text, so later
            // conversions still use the original id.
            stringId = textComponent.text;
            
        }

        void OnEnable()
        {            
            textComponent.text = BehaviourSingleton<Localizer>.Instance.Convert(stringId);
            EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocalizeText);
        }

        void OnDisable()
        {
            EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocalizeText);
        }

        private void OnLocalizeText(Localizer.LocalizeTextsEvent e)
        {
            textComponent.text = BehaviourSingleton<Localizer>.Instance.Convert(stringId);
        }
    }
}

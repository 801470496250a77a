/*
 * Loads string tables from XML text resources and translates keys into the active locale. Awake
 * first loads the id-to-association table, then parses every listed locale, then chooses the
 * active locale and applies it. That order matters because choosing a locale reads the
 * associations. Convert turns the active id into its association name, and ConvertLang maps the
 * name back to an id. ConvertLang then looks the key up, falling back to "en" and finally to the
 * key itself. Each locale switch broadcasts LocalizeTextsEvent and stores the choice in
 * PlayerPrefs.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Linq;
using System;

namespace Utils.Localization
{
    public class Localizer : BehaviourSingleton<Localizer>
    {
        /// <summary>
        /// The PlayerPrefs key that holds the player's chosen locale id. It is read in ApplyLocales
        /// and written by every SwitchLocale call.
        /// </summary>
        private const string USER_GAME_LOCALE = "USER_GAME_LOCALE";
        /// <summary>
        /// Used when SwitchLocale receives an empty id, and as the fallback locale in ConvertLang.
        /// </summary>
        private const string DEFAULT_GAME_LOCALE = "en";

        [SerializeField]
        private string localizationsPath = default;
        [SerializeField]
        private string localeIdAssociationsPath = default;

        /// <summary>
        /// Only resources whose names appear in this list are parsed. Any other text assets in the
        /// folder are ignored.
        /// </summary>
        [SerializeField]
        private string[] availableLocaleNames = default;

        /// <summary>
        /// When set, this replaces system-language detection, but a locale the player saved earlier
        /// still takes precedence over it.
        /// </summary>
        [SerializeField]
        private string systemLanguageOverrideId = default;

        private LocaleIdAssociation associations;
        private Locale[] locales;

        private string activeLocaleId;

        protected override void Awake()
        {
            base.Awake();

            LoadAssociationsDictionary();

            LoadLocalizations();
            ApplyLocales();
        }

        private void ApplyLocales()
        {
            // A saved locale wins first, then the override, then the device language.
            string id = PlayerPrefs.GetString(USER_GAME_LOCALE);

            if (!string.IsNullOrEmpty(id))
            {
                activeLocaleId = id;
            }
            else if (!string.IsNullOrEmpty(systemLanguageOverrideId))
            {
                activeLocaleId = systemLanguageOverrideId;
            }
            else
            {
                // For example, SystemLanguage.Russian becomes "Russian", which the sample table
                // maps to "ru". A language that is not in the table yields an empty id, and
                // SwitchLocale then falls back to "en".
                activeLocaleId = GetLocaleIdByAssociation(Application.systemLanguage.ToString());
            }

            SwitchLocale(activeLocaleId);
        }

        private void LoadLocalizations()
        {
            TextAsset[] rawLocalizations = Resources.LoadAll<TextAsset>(localizationsPath);
            List<Locale> parsedLocales = new List<Locale>();

            foreach (var locale in rawLocalizations)
            {
                // The asset name, with any ".xml" removed, becomes the locale id that is checked
                // against availableLocaleNames.
                string name = locale.name.Replace(".xml", string.Empty);

                if (availableLocaleNames.Contains(name))
                {
                    parsedLocales.Add(LoadLocaleFromXml(name, locale.text));
                }
            }

            // The array keeps the order returned by Resources.LoadAll, and that order decides the
            // cycle used by the parameterless SwitchLocale.
            locales = parsedLocales.ToArray();
        }

        private Locale LoadLocaleFromXml(string localeName, string xmlString)
        {
            var mStrings = new Dictionary<string, string>();
            var doc = new XmlDocument();
            // Setting XmlResolver to null stops the document from resolving external DTDs or
            // entities while it loads.
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);

            // Each child of the root becomes one entry, mapping its name attribute to the value of
            // its first child node. For example, an element named "%PLAY%" whose text is "Play"
            // maps "%PLAY%" to "Play". Nodes without a name or a text value are skipped. A
            // repeated name keeps the last value.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlNode child = node.ChildNodes[0];

                if (node.Attributes != null && node.Attributes["name"] != null && node.Attributes["name"].Value != null && child != null && child.Value != null)
                {
                    mStrings[node.Attributes["name"].Value] = child.Value;
                }
            }

            return new Locale()
            {
                id = localeName,
                strings = mStrings
            };
        }

        private void LoadAssociationsDictionary()
        {
            TextAsset associationsJsonTxt = Resources.Load<TextAsset>(localeIdAssociationsPath);
            string jsonTxt = null;

            if (associationsJsonTxt != null)
            {
                jsonTxt = associationsJsonTxt.text;
            }

            // A missing asset and an empty text both fall back to the built-in en/ru sample table.
            if (string.IsNullOrEmpty(jsonTxt))
            {
                associations = LocaleIdAssociation.GenerateSample();
            }
            else
            {
                associations = JsonUtility.FromJson<LocaleIdAssociation>(jsonTxt);
            }
        }

        public void SwitchLocale(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                activeLocaleId = id;
            }
            else
            {
                activeLocaleId = DEFAULT_GAME_LOCALE;
            }

            // Listeners receive the event before the new id is saved. They read the new id through
            // Convert or GetActiveLocale.
            EventManager.Send(new LocalizeTextsEvent());

            PlayerPrefs.SetString(USER_GAME_LOCALE, activeLocaleId);
        }

        public void SwitchLocale()
        {
            // Moves to the next locale in order. With [en, ru], "en" becomes "ru". When the active
            // id is last or not in the list, the loop finds no match and the first locale is
            // chosen, so at least one locale must be loaded.
            for (int i = 0; i < locales.Length; i++)
            {
                if (locales[i].id == activeLocaleId && i < locales.Length - 1)
                {
                    SwitchLocale(locales[i + 1].id);
                    return;
                }
            }

            SwitchLocale(locales[0].id);
        }

        public string Convert(string str)
        {
            // The active id is turned into its association name here, and ConvertLang turns that
            // name back into an id.
            return ConvertLang(str, GetAssociationByLocaleId(activeLocaleId));
        }

        public string ConvertLang(string id, string lang)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(lang))
            {
                // The key is cut down to the span between the first and last '%', inclusive. For
                // example, "Title %PLAY% x" becomes "%PLAY%". With fewer than two '%' characters
                // the whole string is kept.
                int startIndex = id.IndexOf('%');
                int endIndex = id.LastIndexOf('%');

                if (startIndex >= 0 && endIndex > 0 && startIndex < endIndex)
                {
                    id = id.Substring(startIndex, endIndex - startIndex + 1);
                }
            }

            string locId = GetLocaleIdByAssociation(lang);

            // FindLast with a ContainsKey filter picks the last locale with this id that actually
            // defines the key.
            var locale = Array.FindLast(locales, (l) => l.id == locId && l.strings.ContainsKey(id));
            var fallbackLocale = Array.FindLast(locales, (l) => l.id == DEFAULT_GAME_LOCALE);

            if (locale != null && locale.strings.ContainsKey(id))
            {
                return locale.strings[id];
            }

            // This is logged whenever the requested locale lacks the key, even when the fallback
            // then supplies it.
            Debug.Log("LOCALIZER: ConvertLang Error : " + id + " / " + lang + " / ");

            if (fallbackLocale != null && fallbackLocale.strings.ContainsKey(id))
            {
                Debug.Log("LOCALIZER : Id : + " + id + " + not found in " + locId + " / " + lang + " . Using fallback string for id !!!");
                return fallbackLocale.strings[id];
            }

            return GetNotLocalizedMessage(id);
        }

        private string GetAssociationByLocaleId(string id)
        {
            return associations.GetAssociation(id);
        }

        private string GetLocaleIdByAssociation(string association)
        {
            return associations.GetId(association);
        }

        private string GetLocaleLocalizedLanguage(string id)
        {
            return associations.GetLocalizedLanguage(id);
        }

        private string GetNotLocalizedMessage(string id)
        {
            Debug.Log("LOCALIZATION ERROR !!! ID : " + id + " IN LOCALE : " + activeLocaleId + " - NOT FOUND");

            // Returns the key, possibly trimmed, so that missing text shows up on screen as its
            // key.
            return id;
        }

        public string GetActiveLocale()
        {
            return activeLocaleId;
        }

        private class Locale
        {
            public string id;
            public Dictionary<string, string> strings;
        }

        public class LocalizeTextsEvent : EventManager.IEvent
        {
        }
    }
}

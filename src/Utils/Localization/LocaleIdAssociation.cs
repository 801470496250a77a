/*
 * Holds a two-way table between locale ids, such as "en", and association names, such as system
 * language names, plus each locale's display name. The table is filled either by JsonUtility
 * through the serialized private field or by the constructor from parallel arrays. Each lookup is
 * a linear FindLast, so when entries are duplicated the later one wins, and a miss returns an
 * empty string.
 */
using System;
using UnityEngine;

namespace Utils.Localization
{
    public class LocaleIdAssociation
    {
        /// <summary>
        /// Private but serialized, so JsonUtility fills it from a JSON object whose array is named
        /// "values".
        /// </summary>
        [SerializeField]
        private IdAssociationData[] values;

        public LocaleIdAssociation() { }

        /// <summary>
        /// The arrays are parallel, indexed by position. associations and localizedLanguages must
        /// each be at least as long as ids, or the indexing throws.
        /// </summary>
        public LocaleIdAssociation(string[] ids, string[] associations, string[] localizedLanguages)
        {
            values = new IdAssociationData[ids.Length];

            for (int i = 0; i < ids.Length; i++)
            {
                values[i] = new IdAssociationData()
                {
                    id = ids[i],
                    association = associations[i],
                    localizedLanguage = localizedLanguages[i]
                };
            }
        }

        [Serializable]
        private class IdAssociationData
        {
            public string id;
            public string association;
            public string localizedLanguage;
        }

        public string GetId(string association)
        {
            // Matching ignores case through ToLower, so "english" finds "English". A null argument
            // or a null stored association throws.
            var value = Array.FindLast(values, v => v.association.ToLower() == association.ToLower());

            if (value != null)
            {
                return value.id;
            }
            else
            {
                return string.Empty;
            }
        }

        public string GetAssociation(string id)
        {
            // Id matching is exact and case-sensitive, unlike the association match in GetId.
            var value = Array.FindLast(values, v => v.id == id);

            if (value != null)
            {
                return value.association;
            }
            else
            {
                return string.Empty;
            }
        }

        public string GetLocalizedLanguage(string id)
        {
            var value = Array.FindLast(values, v => v.id == id);

            if (value != null)
            {
                return value.localizedLanguage;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the table that Localizer uses when no JSON asset is found or when the asset's
        /// text is empty.
        /// </summary>
        public static LocaleIdAssociation GenerateSample()
        {
            string[] ids = new string[] { "en", "ru" };
            string[] associations = new string[] { "English", "Russian" };
            string[] localizedLanguages = new string[] { "English", "Русский" };

            return new LocaleIdAssociation(ids, associations, localizedLanguages);
        }
    }
}

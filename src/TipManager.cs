/*
 * Picks a random localized tip for a module category from lists filled in the inspector. Start
 * maps Ballistic, Missile, Energy and Engine to the four lists, and any other category falls back
 * to the Engine list.
 */
using Utils.Localization;
using System.Collections.Generic;
using UnityEngine;

public class TipManager : NonPersistentSingleton<TipManager>
{

    [SerializeField]
    private List<string> m_ballisticTips = new List<string>();
    [SerializeField]
    private List<string> m_missileTips = new List<string>();
    [SerializeField]
    private List<string> m_laserTips = new List<string>();
    [SerializeField]
    private List<string> m_miscTips = new List<string>();

    private Dictionary<ModuleCategories, List<string>> m_tipDatabase = new Dictionary<ModuleCategories, List<string>>();
    
    void Start()
    {
        m_tipDatabase.Add(ModuleCategories.Ballistic, m_ballisticTips);
        m_tipDatabase.Add(ModuleCategories.Missile, m_missileTips);
        m_tipDatabase.Add(ModuleCategories.Energy, m_laserTips);
        m_tipDatabase.Add(ModuleCategories.Engine, m_miscTips);
    }

    public string GetTip(ModuleCategories category)
    {
        if (!m_tipDatabase.ContainsKey(category))
            category = ModuleCategories.Engine;
        // Random.Range with int arguments excludes the upper bound, so every index it returns is
        // valid. An empty list makes the indexer throw.
        return Localizer.Instance.Convert(m_tipDatabase[category][Random.Range(0, m_tipDatabase[category].Count)]);
    }



}

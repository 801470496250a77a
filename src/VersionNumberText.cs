/*
 * Adds the application version and bundle version code to a Text label on enable and after each
 * LocalizeTextsEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;

public class VersionNumberText : MonoBehaviour
{
    [SerializeField]
    private Text m_text;

    
	void OnEnable () 
    {        
        SetVersion();
        EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
	}

    void OnDisable()
    {
        EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
    }

    private void SetVersion()
    {
        // Appends rather than replaces, keeping whatever label text precedes it, in the form "
        // version (code)".
        m_text.text += " " + BehaviourSingleton<Settings>.Instance.applicationVersionHACK + " (" + BehaviourSingleton<Settings>.Instance.bundleVersionCode + ")";
    }

    private void OnLocaleChanged(Localizer.LocalizeTextsEvent e)
    {
        SetVersion();
    }
}

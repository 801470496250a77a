/*
 * Keeps a Text showing a number with commas between groups of three digits, reformatting whenever
 * something else changes the text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TextNumberDotDivider : MonoBehaviour 
{
    private Text m_text;
    private string m_lastText;

	void Start () 
    {
        m_text = GetComponent<Text>();
	}
	
	void Update () 
    {
        // m_lastText holds the formatted result, so unchanged text is not reformatted again.
        if(!m_text.text.Equals(m_lastText))
        {
            m_text.text = Convert(m_text.text);
            m_lastText = m_text.text;
        }
	}

    /// <summary>
    /// Walks from the last character and adds a comma before every fourth one: "1234567" gives
    /// "1,234,567". It works on characters, not numeric value.
    /// </summary>
    public static string Convert(string str)
    {
        string res = string.Empty;
        int groupPosition = 1;
        for (int i = str.Length-1; i >= 0; i--)
        {
            res = str.Substring(i, 1) + (groupPosition == 4 ? "," : string.Empty) + res;
            if (groupPosition == 4)
            {
                groupPosition = 1;
            }
            groupPosition++;
        }
        return res;
    }
}

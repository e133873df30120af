/*
 * Removes from the input field's text every character within the range given in the pattern.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class UIExcludeUnicodeString : MonoBehaviour {

	[SerializeField]
	private UnityEngine.UI.InputField m_inputField;
	public void StripUnicode()
	{
		 m_inputField.text =  Regex.Replace(m_inputField.text,@"[⌀-⯿]",string.Empty);
	}
}

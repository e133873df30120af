/*
 * On enable, looks up the currency reward for item m_id. It writes either the first amount through
 * the m_loc localized format or "+amount" for the currency named in m_currencySpecific.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGetRewardAmount : MonoBehaviour
{
    [SerializeField]
    Text m_text;
    [SerializeField]
    string m_loc;
    [SerializeField]
    string m_id;
    [SerializeField]
    string m_currencySpecific = string.Empty;
    void OnEnable()
    {
        string[] names;
        uint[] amounts;
        Bootstrap.Instance.PlayfabManager.GetCurrencyRewardForItem(m_id, out names, out amounts);

        if( m_currencySpecific == string.Empty )
        {
            m_text.text = I2.Loc.ScriptLocalization.GetFormat(m_loc, string.Format("{0:n0}", amounts[0]));
        }
        else
        {
            // names and amounts are parallel arrays; when no name matches, the text keeps its
            // current value.
            for(int i = 0; i < names.Length; ++i)
            {
                if( names[i] == m_currencySpecific )
                {
                    m_text.text = string.Format("+{0:n0}", amounts[i]);
                    break;
                }
            }
        }
    }
}

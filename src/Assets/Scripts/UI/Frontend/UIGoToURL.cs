/*
 * Opens links: either a mailto email prefilled with the player's nickname, the subject, the player
 * ID and device info, or any URL passed in.
 */
using UnityEngine;

public class UIGoToURL : MonoBehaviour
{
    [SerializeField]
    string m_email;
    [SerializeField]
    string m_subject;

    public void GoToURL()
    {
        // EscapeURL encodes spaces as "+", which mail clients leave as literal plus signs in
        // mailto links, so they are swapped for "%20", and %0A puts line breaks in the body.
        string url = "mailto:" + m_email + "?subject=" + 
                     WWW.EscapeURL(Bootstrap.Instance.PlayfabManager.Nickname.ToString()).Replace("+", "%20") + ":%20" +
                     WWW.EscapeURL(m_subject).Replace("+", "%20") + 
                     "&body=%0A%0A---PlayerInfo---%0APlayer%20ID:%20" + 
                     WWW.EscapeURL(Bootstrap.Instance.PlayfabManager.PlayFabID.ToString()) + "%0APlatform:%20" + 
                     WWW.EscapeURL(SystemInfo.deviceModel).Replace("+", "%20") + "%0AOS:%20" +
                     WWW.EscapeURL(SystemInfo.operatingSystem).Replace("+", "%20");
        print(url);
        Application.OpenURL(url);
    }

    public void SimpleLink(string s)
    {
        Application.OpenURL(s);
    }
}

/*
 * Points a compass at the leader by rotating it about z using the signed angle between the car's
 * forward and the direction to the leader. It fades in while a leader position exists and the
 * local player is not the leader, and fades out otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICompass : MonoBehaviour {

    [SerializeField]
    private Image[] m_images;

    [SerializeField]
    private float m_fadeTime;

    float timer;

    private void Update()
    {
        if (Car.LocalPlayerCar != null && Game.Instance.HaveLeaderPosition && !Game.Instance.AmILeader)
        {
            // Timer runs up while a leader should be shown and down otherwise. It is clamped
            // below, so alpha = timer / m_fadeTime stays between 0 and 1; with a fade time of 0.5,
            // a timer of 0.25 gives 50% alpha.
            timer += Time.deltaTime;

            transform.localRotation = Quaternion.AngleAxis(MathExtensions.AngleSigned(
                (Game.Instance.LeaderPosition - Car.LocalPlayerCar.transform.position).normalized
                , Car.LocalPlayerCar.transform.forward, Vector3.up), Vector3.forward);
        }
        else
        {
            timer -= Time.deltaTime;
        }

        timer = Mathf.Clamp(timer, 0, m_fadeTime);

        foreach (Image i in m_images)
        {
            i.color = new Color(1, 1, 1, timer / m_fadeTime);
        }
    }
}

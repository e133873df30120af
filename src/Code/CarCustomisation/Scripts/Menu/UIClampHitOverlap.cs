/*
 * Keeps hit numbers out of a rectangle around this UI element by adding a damped push velocity to
 * each number's offset.
 */
using UnityEngine;

public class UIClampHitOverlap : MonoBehaviour {
    [SerializeField]
    RectTransform myRect;

    MinMax myXRange = new MinMax();
    MinMax myYRange = new MinMax();

    [SerializeField]
    float m_border;

    [SerializeField]
    float m_pushFactor;

    [SerializeField]
    float m_dampen;

    /// <summary>
    /// Builds the rect's bounds in the parent's space, grown on every side by m_border. This is
    /// computed once, so later moves or resizes are not picked up.
    /// </summary>
    void Start() {
        myXRange.Min = myRect.rect.xMin + transform.localPosition.x - m_border;
        myXRange.Max = myRect.rect.xMax + transform.localPosition.x + m_border;
        myYRange.Min = myRect.rect.yMin + transform.localPosition.y - m_border;
        myYRange.Max = myRect.rect.yMax + transform.localPosition.y + m_border;
    }

    public void CheckForOverlap(UIHitNumber h) {
        if (myXRange.Within(h.m_finalPosition.x) && myYRange.Within(h.m_finalPosition.y)) {
            // Distance from the hit number to each of the four edges. The smallest is how deep it
            // sits inside from the nearest edge.
            float[] distances = new float[] {
                    Mathf.Abs(h.m_finalPosition.x - myXRange.Max),
                    Mathf.Abs(myXRange.Min - h.m_finalPosition.x),
                    Mathf.Abs(h.m_finalPosition.y - myYRange.Max),
                    Mathf.Abs(myYRange.Min - h.m_finalPosition.y)
                };
            float min = Mathf.Min(distances);

            // The push points opposite the hit number's desired clamped position and scales with
            // that depth. The factor of Time.deltaTime * 60 keeps the force per second the same at
            // any frame rate.
            h.m_UIPushVel += -h.MyDesiredClampedPosition().normalized * min * m_pushFactor * Time.deltaTime * 60.0f;
        }

        // Velocity is applied on every call, even outside the rect, so an earlier push keeps
        // carrying the number until damping removes it.
        h.m_offset += h.m_UIPushVel;

        // Damping is frame-rate independent: at 60 fps the velocity is multiplied by m_dampen once
        // per frame. With a dampen of 0.9 at 30 fps, the factor is 0.81.
        h.m_UIPushVel *= Mathf.Pow(m_dampen, Time.deltaTime * 60.0f);

        h.m_finalPosition = h.MyDesiredClampedPosition();
    }
}

/*
 * Shows a slowly turning podium that cycles through a list of cars on two display slots. Update
 * spins the transform by m_rate degrees per second around m_axis; when the Y Euler angle is about
 * to pass 90 it swaps the first display, and when it is about to pass 270 it swaps the second.
 * Each swap is a coroutine that shrinks the display, loads the next car and grows it back. All
 * swaps share m_currindex, so the two slots keep taking turns through the list. OnEnable resets
 * the angle and reseeds both cars.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UICarSalePodium : MonoBehaviour
{
    [SerializeField]
    Vector3 m_axis;

    [SerializeField]
    float m_rate;

    // Car Switching
    [Header("CarSwitching")]
    [SerializeField]
    UIRewardController m_rewardController;

    [SerializeField]
    [Header("Car to load")]
    StoredCar[] m_carToLoad;

    [SerializeField]
    float m_wheelsAngle;

    [SerializeField]
    UILoadDisplayCar m_displayCar1;

    [SerializeField]
    UILoadDisplayCar m_displayCar2;

    [SerializeField]
    [Header("CarSwapAnim")]
    float m_transitionTime;

    [SerializeField]
    AnimationCurve m_transitionCurve;
    int m_currindex;

    /// <summary>
    /// Starting at 200 degrees puts the next crossing at 270, so the second display is the first to
    /// change.
    /// </summary>
    private void OnEnable()
    {    
        gameObject.transform.localRotation = Quaternion.AngleAxis(200.0f, m_axis);
        SetUpCars();
    }
    // Update is called once per frame
    void Update()
    {
        if( gameObject.transform.localRotation.eulerAngles.y < 90.0f )
        {
            // A swap starts only on the frame whose step carries the angle across the threshold.
            // For example, at 30 degrees per second and 0.1 s per frame the step is 3 degrees, so
            // going from 88.5 to 91.5 fires once.
            if ((gameObject.transform.localRotation * Quaternion.AngleAxis(m_rate * Time.deltaTime, m_axis)).eulerAngles.y > 90.0f )
            {
                StartCoroutine(ChangeCar(m_displayCar1));
            }
        }

        if (gameObject.transform.localRotation.eulerAngles.y < 270.0f)
        {
            if ((gameObject.transform.localRotation * Quaternion.AngleAxis(m_rate * Time.deltaTime, m_axis)).eulerAngles.y > 270.0f)
            {
                StartCoroutine(ChangeCar(m_displayCar2));
            }
        }

        gameObject.transform.localRotation = gameObject.transform.localRotation * Quaternion.AngleAxis(m_rate * Time.deltaTime, m_axis);
    }

    void SetUpCars() 
    {
        // Stopping coroutines cancels any half-finished swap, so the scales are forced back to one
        // right after.
        StopAllCoroutines();
        m_displayCar1.transform.localScale = Vector3.one;
        m_displayCar2.transform.localScale = Vector3.one;
        // With 3 cars, a roll of 47 gives index 2 for the first display and (2+1)%3 = 0 for the
        // second.
        m_currindex = Random.Range( 0, 100 ) % m_carToLoad.Length;
        m_displayCar1.UpdateCar(m_carToLoad[m_currindex]);
        m_currindex = ( m_currindex + 1 ) % m_carToLoad.Length;
        m_displayCar2.UpdateCar(m_carToLoad[m_currindex]);
    }

    IEnumerator ChangeCar( UILoadDisplayCar ldc )
    {
        // The index moves on before the shrink, so this display gets the car after the one last
        // loaded anywhere.
        m_currindex = (m_currindex + 1) % m_carToLoad.Length;

        Vector3 origScale = ldc.transform.localScale;
        float time = 0.0f;

        while (time < m_transitionTime)
        { 
            // The unclamped lerp lets the curve overshoot past 0.6 or 1.
            ldc.transform.localScale = Vector3.LerpUnclamped(origScale, origScale * 0.6f, m_transitionCurve.Evaluate(time / m_transitionTime));
            time = time + Time.deltaTime;
            yield return null;
        }

        ldc.UpdateCar(m_carToLoad[m_currindex]);

        time = 0.0f;

        while (time < m_transitionTime)
        {
            // The curve is played backwards here, so the growth mirrors the shrink.
            ldc.transform.localScale = Vector3.LerpUnclamped(origScale, origScale * 0.6f, m_transitionCurve.Evaluate(1.0f - time / m_transitionTime));
            time = time + Time.deltaTime;
            yield return null;
        }

        // The last frame may stop short of time equal to m_transitionTime, so the exact scale is
        // set here.
        ldc.transform.localScale = origScale;
    }
}

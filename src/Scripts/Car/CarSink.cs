using UnityEngine;

public class CarSink : MonoBehaviour
{
    [SerializeField]
    private float m_sinkTime = 1.0f;

    float m_currentTime = 0.0f;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        m_currentTime += Time.deltaTime;
        // Lerp clamps the fraction, so the scale stays at zero if a long frame overshoots.
        transform.localScale = Vector3.Lerp( Vector3.one, Vector3.zero, m_currentTime / m_sinkTime );

        // Destroyed on the first frame the elapsed time reaches m_sinkTime.
        if( m_currentTime >= m_sinkTime )
            Destroy( gameObject );
    }
}

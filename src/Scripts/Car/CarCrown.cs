/*
 * Each frame, rescales the confetti bursts under SPFX/Confetti by the root Car's SpeedFactor. The
 * Car and the emission module are looked up on first use and then cached.
 */
using UnityEngine;

public class CarCrown : MonoBehaviour
{
    public Car m_car;

    private ParticleSystem.EmissionModule? m_emission;
    private ParticleSystem.Burst[] m_bursts = new ParticleSystem.Burst[2];

	// Update is called once per frame
	void Update ()
    {
        if (m_car == null)
        {
            m_car = transform.root.GetComponent<Car>();
        }

        if (!m_emission.HasValue)
        {
            m_emission = transform.FindChild("SPFX").FindChild("Confetti").GetComponent<ParticleSystem>().emission;
        }

        int burstCount = m_emission.Value.GetBursts(m_bursts);

        for (int i = 0; i < burstCount; ++i)
        {
            // The casts truncate: a SpeedFactor of 0.5 gives 7 to 10 particles per burst.
            m_bursts[i].minCount = (short)(15.0f * m_car.SpeedFactor);
            m_bursts[i].maxCount = (short)(20.0f * m_car.SpeedFactor);
        }

        m_emission.Value.SetBursts(m_bursts);
    }
}

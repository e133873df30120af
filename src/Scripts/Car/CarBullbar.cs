/*
 * Counts the wall colliders overlapping this bullbar trigger on each physics step. It also reports
 * first contact with another car that is neither dead nor disabled for ROI to its Car, through
 * CollidedOtherCar. Repeats are throttled by a per-instance timer and by a static per-pair timeout
 * table, which RemoveCollisionParticles clears.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarBullbar : MonoBehaviour {
    /// <summary>
    /// Maps a (this car, other object) pair to the Time.time before which that pair is not reported
    /// again. A hitting B and B hitting A are separate keys.
    /// </summary>
    private static Dictionary<Tuple<GameObject, GameObject>, float> m_collisionTimeout = new Dictionary<Tuple<GameObject, GameObject>, float>();
    private int m_collisions;
    public int CollisionsActive {
        get { return m_collisions; }
    }

    public Car m_car;

    float m_otherColliderParticleTime = 0.0f;

    void Update() {
        MathExtensions.TimerTowardsZero(ref m_otherColliderParticleTime);
    }

    void OnDisable() {
        m_collisions = 0;
    }

    /// <summary>
    /// Reset before each physics step's trigger callbacks, so CollisionsActive reflects only the
    /// latest step.
    /// </summary>
    void FixedUpdate() {
        m_collisions = 0;
    }

    void OnTriggerStay( Collider collision ) {
        if( collision.gameObject.CompareTag( Tags.Walls ) || ( m_car.IsAI && collision.gameObject.CompareTag( Tags.AIWalls ) ) )
            m_collisions++;
    }

    void OnTriggerEnter( Collider collision ) {
        if( m_car.ForUI )
            return;

        if( collision.gameObject.CompareTag( Tags.Player ) ) {
            if( collision.gameObject != transform.parent.gameObject ) {
                if( m_otherColliderParticleTime == 0.0f ) {
                    Car other = collision.gameObject.GetComponent<Car>();
                    if( other != null && !other.IsDead && !other.IsDisabledForROI ) {
                        // Set even when the pair timeout below blocks the call, so this instance
                        // still waits 1.5 s.
                        m_otherColliderParticleTime = 1.5f;

                        Tuple<GameObject, GameObject> carToCarCollision = new Tuple<GameObject, GameObject>( m_car.gameObject, collision.gameObject );
                        if( !m_collisionTimeout.ContainsKey( carToCarCollision ) || m_collisionTimeout[carToCarCollision] <= Time.time ) {
                            // Mathf.Sign gives +1 or -1 depending on which side of the car's
                            // forward axis the other car lies, so the turn passed is -45 or +45. A
                            // zero angle counts as +1.
                            float angleSigned = Mathf.Sign( MathExtensions.AngleSigned( m_car.transform.forward, ( collision.transform.position - m_car.transform.position ).normalized, Vector3.up ) );
                            m_car.CollidedOtherCar( other, -45.0f * angleSigned );
                            m_collisionTimeout[carToCarCollision] = Time.time + 1.5f;
                        }
                    }
                }
            }
        }
    }

    public static void RemoveCollisionParticles() {
        m_collisionTimeout.Clear();
    }
}

using System.Linq;
using UnityEngine;

/// <summary>
/// This class performs camera shake by offsetting the camera's vanishing point.
/// 
/// This camera can be "forced" into executing shakes, and uses a prioritization
/// system to defend higher-priority effects from being overridden.
/// </summary>
public class UICameraShakeable : MonoBehaviour
{
    // Primary camera reference
    Camera m_camera;

    // Camera effect tracking
    ForceEffect m_currentForceEffect = null;
    float m_currentEffectIntensity = 0.0f;
    float m_currentForceRumbleTime = 0.0f;

    // Screen rumble applied this frame by the current forced effect.
    Vector2 m_currentScreenRumble = Vector2.zero;

    // Displayed effect variables
    [SerializeField]
    protected ForceEffect m_displayForceEffect;     // Canned force effect for artists to make use of

    /// <summary>
    /// Use this method to have the camera apply the canned display force at full intensity.
    /// </summary>
    public void ApplyDisplayEffect()
    {
        ApplyForceEffect(m_displayForceEffect, 1.0f);
    }

    /// <summary>
    /// Applies a force effect to the camera, and starts the tick count.
    /// </summary>
    /// <param name="intensity">
    /// Used to modify the force's amplitude.  This is multiplied by the user's player pref option
    /// for the level of force motions in the game.
    /// </param>
    public void ApplyForceEffect(ForceEffect effect, float intensity = 1.0f)
    {
        // Only a strictly higher current priority blocks; an equal-priority effect replaces the
        // current one and restarts it.
        if (m_currentForceEffect != null && m_currentForceEffect.m_priority > effect.m_priority)
            return;

        // A missing preference counts as 1. E.g. intensity 0.5 with a preference of 0.8 gives 0.4.
        m_currentEffectIntensity = intensity * PlayerPrefs.GetFloat("GlobalEffectIntensity", 1.0f);
        m_currentForceEffect = effect;

        m_currentForceRumbleTime = 0;
    }

    void Start()
    {
        // Requires a Camera on the same GameObject; Update uses it every frame.
        m_camera = GetComponent<Camera>();
    }

    /// <summary>
    /// Apply all highest level effects:  this should be called after Update, regardless of where Update has been processed.
    /// </summary>
    void LateUpdate()
    {
        // Update has already reset the projection this frame, so the offset lands on a fresh
        // matrix and never accumulates.
        ApplyEffects();
    }

    /// <summary>
    /// Apply the current rumble to the camera's vanishing point.
    /// </summary>
    void ApplyEffects()
    {
        // With no effect, nothing is applied and the projection reset in Update stays in place.
        if (m_currentForceEffect != null && m_currentForceEffect.m_hasRumbleCamera)
        {
            // Update vanishing point if we're rumbling
            Vector2 offset = Vector2.zero;
            // Rumble is about -1..1, scaled to near-plane units; e.g. 0.5 * 0.001 * 20 * 1 = 0.01.
            offset.x = m_currentScreenRumble.x * 0.001f * m_currentForceEffect.m_maxRumbleIntensity.x * m_currentEffectIntensity;
            offset.y = m_currentScreenRumble.y * 0.001f * m_currentForceEffect.m_maxRumbleIntensity.y * m_currentEffectIntensity;
            SetVanishingPoint(m_camera, offset);
        }
    }

    #region Vanishing point FOV editing

    void SetVanishingPoint(Camera cam, Vector2 perspectiveOffset)
    {
        Matrix4x4 originalMatrix = cam.projectionMatrix;
        // m00 = 2·near/width, so this recovers the near-plane size; e.g. near 0.3 and m00 1.5 give
        // width 0.4.
        float w = 2.0f * cam.nearClipPlane / originalMatrix.m00;
        float h = 2.0f * cam.nearClipPlane / originalMatrix.m11;

        float x = (w * 0.5f);
        float y = (h * 0.5f);

        // Both edges move by the same amount, so the frustum keeps its size and only its centre
        // shifts.
        float left = -x - perspectiveOffset.x;
        float right = left + w;
        float bottom = -y - perspectiveOffset.y;
        float top = bottom + h;

        cam.projectionMatrix = PerspectiveOffCenter(left, right, bottom, top, cam.nearClipPlane, cam.farClipPlane);
    }

    /// <summary>
    /// Off-center perspective projection in OpenGL convention; each left/right, bottom/top and
    /// near/far pair must differ to avoid dividing by zero.
    /// </summary>
    static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
    {
        float x = 2.0F * near / (right - left);
        float y = 2.0F * near / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        float c = -(far + near) / (far - near);

        float d = -(2.0F * far * near) / (far - near);
        float e = -1.0F;

        Matrix4x4 m = Matrix4x4.identity;
        m[0, 0] = x;
        m[0, 1] = 0;
        m[0, 2] = a;
        m[0, 3] = 0;
        m[1, 0] = 0;
        m[1, 1] = y;
        m[1, 2] = b;
        m[1, 3] = 0;
        m[2, 0] = 0;
        m[2, 1] = 0;
        m[2, 2] = c;
        m[2, 3] = d;
        m[3, 0] = 0;
        m[3, 1] = 0;
        m[3, 2] = e;
        m[3, 3] = 0;
        return m;
    }

    #endregion

    /// <summary>
    /// Evaluates the force effects and updates the camera's pertinent features
    /// </summary>
    void Update()
    {
        // Reset projection matrix so that our camera is ready to have it's vanishing point adjusted
        m_camera.ResetProjectionMatrix();

        // Update rumble perlin
        if (m_currentForceEffect != null)
        {
            // Determine if the effect is finished
            bool complete = true;

            // Apply rumble
            if(m_currentForceEffect.m_hasRumbleCamera)
            {
                // Retrieve rumble to be applied this frame per camera
                switch (m_currentForceEffect.m_rumbleType)
                {
                    case GameCameraRumble.RumbleType.Perlin:
                        m_currentScreenRumble = GameCameraRumble.GetRumblePerlin(m_currentForceEffect.m_perlinFrequency);
                        break;
                    case GameCameraRumble.RumbleType.PerlinSin:
                        m_currentScreenRumble = GameCameraRumble.GetRumblePerlinSin(m_currentForceEffect.m_perlinFrequency);
                        break;
                    case GameCameraRumble.RumbleType.BellCurve:
                        m_currentScreenRumble = GameCameraRumble.GetRumbleBellCurve();
                        break;
                }

                // Scale the rumble down per the intensity function
                m_currentScreenRumble.x *= m_currentForceEffect.m_intensityCurve.Evaluate(m_currentForceRumbleTime / m_currentForceEffect.m_rumbleTime);
                m_currentScreenRumble.y *= m_currentForceEffect.m_intensityCurve.Evaluate(m_currentForceRumbleTime / m_currentForceEffect.m_rumbleTime);

                // If we're not done setting the complete flag
                if (m_currentForceRumbleTime < m_currentForceEffect.m_rumbleTime)
                {
                    complete = false;
                }
                else
                {
                    // Reset the motion
                    m_currentScreenRumble = Vector2.zero;
                }

                // Advance time
                m_currentForceRumbleTime += Time.deltaTime;
                m_currentForceRumbleTime = Mathf.Min(m_currentForceRumbleTime, m_currentForceEffect.m_rumbleTime);
            }

            // Clear this effect if complete
            if (complete == true)
            {
                // Clearing it lets effects of any priority be accepted again.
                m_currentForceEffect = null;
            }
        }
    }
}

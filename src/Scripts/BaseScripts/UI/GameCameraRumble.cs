using UnityEngine;

/// <summary>
/// This class contains helper methods for retrieving random values that can be used for camera rumble.
/// </summary>
public static class GameCameraRumble
{
    public enum RumbleType
    {
        Perlin,
        PerlinSin,
        BellCurve
    };

    /// <summary>
    /// Returns Perlin noise as a vector
    /// </summary>
    public static Vector2 GetRumblePerlin(float freq)
    {
        // Time is scaled along separate noise axes so x and y differ; a larger freq shakes faster.
        float xRumble = Mathf.PerlinNoise(Time.time * freq, 0);
        float yRumble = Mathf.PerlinNoise(0, Time.time * freq);

        // PerlinNoise is roughly 0..1; remap to -1..1, e.g. 0.75 becomes 0.5.
        return new Vector2((xRumble * 2.0f) - 1.0f, (yRumble * 2.0f) - 1.0f);
    }

    /// <summary>
    /// Returns sine-driven Perlin noise as a vector
    /// </summary>
    public static Vector2 GetRumblePerlinSin(float freq)
    {
        // Sin bounds the sample coordinate to -1..1, so the shake repeats every 2π/freq seconds.
        float xRumble = Mathf.PerlinNoise(Mathf.Sin(Time.time * freq), 0);
        float yRumble = Mathf.PerlinNoise(0, Mathf.Sin(Time.time * freq));

        return new Vector2((xRumble * 2.0f) - 1.0f, (yRumble * 2.0f) - 1.0f);
    }

    /// <summary>
    /// Returns bell curve noise as a vector
    /// </summary>
    public static Vector2 GetRumbleBellCurve()
    {
        float xRumble = (float)RandomExtensions.GaussianRandom();
        float yRumble = (float)RandomExtensions.GaussianRandom();

        return new Vector2((xRumble * 2.0f) - 1.0f, (yRumble * 2.0f) - 1.0f);
    }
}

using UnityEngine;

/// <summary>
/// Interpolation helpers beyond Mathf.
/// </summary>
public static class Mathfx {
    /// <summary>
    /// Eases in and out between start and end: value 0 gives start, 1 gives end, 0.5 the middle,
    /// with zero slope at both ends (3v^2 - 2v^3).
    /// </summary>
    public static float Hermite(float start, float end, float value) {
        return Mathf.Lerp(start, end, value * value * (3.0f - 2.0f * value));
    }
}

using UnityEngine;

/// <summary>
/// Graphics capability checks.
/// </summary>
public static class OpenGLHelpers
{
    /// <summary>
    /// True when the device can render into textures with a depth buffer. Older OpenGL ES devices
    /// cannot; there the avatar views render without depth.
    /// </summary>
    public static bool RenderTexturesFullySupported
    {
        get { return SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth); }
    }
}

/*
 * Cycles this object's material through a list of textures on a fixed timer, which plays them as a
 * looping frame animation. Start switches the renderer to an unlit transparent shader and starts a
 * coroutine that moves on one texture per interval, with no end.
 */
using UnityEngine;
using System.Collections;

public class AnimatedExitSign : MonoBehaviour
{
    const string SHADER_NAME = "Unlit/Transparent";
    const string MAIN_TEX_NAME = "_MainTex";

    Material _material;
    int _currentTextureIndex;

    public Texture[] ExitSignTextures;
    public float TimeBetweenSwitching = 0.1f;

    void Start()
    {
        // An empty array would make the modulo below divide by zero, so the component disables
        // itself and never starts the coroutine.
        if (ExitSignTextures.Length == 0)
        {
            TORBENIADebug.LogError(string.Format("AnimatedExitSign.Start() - No textures set on {0}.", name));
            enabled = false;
            return;
        }

        // Reading material gives this renderer its own material instance, so the shader and
        // texture changes do not reach other objects that share the asset.
        _material = GetComponent<MeshRenderer>().material;
        _material.shader = Shader.Find(SHADER_NAME);
        StartCoroutine(SwitchTexture());
    }

    IEnumerator SwitchTexture()
    {
        while (true)
        {
            yield return new WaitForSeconds(TimeBetweenSwitching);
            _currentTextureIndex += 1;
            // The modulo wraps back to the start: with three textures the order shown is 1, 2, 0,
            // 1, and so on. Index 0 appears only after a full cycle, because the first switch
            // comes after the first delay.
            _currentTextureIndex = _currentTextureIndex % ExitSignTextures.Length;
            _material.SetTexture(MAIN_TEX_NAME, ExitSignTextures[_currentTextureIndex]);
        }
    }
}

/*
 * Shows an avatar render through the RawImage on this object. Awake takes the RenderTexture set as
 * the image's texture and logs an error if it is not one. Start removes that texture's depth
 * buffer when render textures are not fully supported.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(RawImage))]
public class BaseAvatarViewUI : MonoBehaviour
{
    private RawImage _rawImageComponent;
    private RenderTexture _renderTexture;

    protected virtual void Awake()
    {
        _rawImageComponent = this.CheckComponentExists<RawImage>();

        _renderTexture = _rawImageComponent.texture as RenderTexture;
        if (_renderTexture == null)
        {
            TORBENIADebug.LogError("[AvatarView:r]AvatarViewUI.Awake - Missing Render Texture!");
        }
    }

    protected virtual void Start()
    {
        InitializeRenderTexture();
    }

    private void InitializeRenderTexture()
    {
        if (!OpenGLHelpers.RenderTexturesFullySupported)
        {
            _renderTexture.depth = 0;
        }
    }
}

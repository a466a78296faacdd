// Stand-in for the Unity engine (UnityEngine.Camera, CameraClearFlags, ParticleSystem, Gizmos): a perspective camera with real
// projection math (60° vertical field of view, aspect of its target or the screen). No GPU: Render only clears the target
// texture to the background colour. Particles keep whether they play; gizmos are editor drawing and draw nothing here.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        const float FieldOfView = 60f;
        const float NearClipPlane = 0.3f;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (Component c in UnityRuntime.LiveComponents())
                    if (c is Camera cam && cam.isActiveAndEnabled && cam.gameObject.tag == "MainCamera") return cam;
                return null;
            }
        }

        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }

        float PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // Nothing is drawn; the target is cleared as the camera's clear flags say.
        public void Render()
        {
            if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
                targetTexture.Clear(backgroundColor);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = PixelHeight > 0f ? PixelWidth / PixelHeight : 1f;
            var local = new Vector3((2f * position.x - 1f) * tan * aspect, (2f * position.y - 1f) * tan, 1f);
            Vector3 direction = transform.rotation * local;
            return new Ray(transform.position + direction * NearClipPlane, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
            => ViewportPointToRay(new Vector3(PixelWidth > 0f ? position.x / PixelWidth : 0f, PixelHeight > 0f ? position.y / PixelHeight : 0f, position.z));
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class ParticleSystem : Component
    {
        bool playing;

        public bool isPlaying => playing;
        public void Play() => Play(true);
        public void Play(bool withChildren) => SetPlaying(true, withChildren);
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => SetPlaying(false, withChildren);

        void SetPlaying(bool value, bool withChildren)
        {
            playing = value;
            if (withChildren)
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                    if (!ReferenceEquals(child, this)) child.playing = value;
        }
    }

    // Editor scene-view drawing: nothing is drawn outside the editor.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}

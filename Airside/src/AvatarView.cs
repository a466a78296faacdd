using System.Collections;
using UnityEngine;
using TORBENIA.UnityExtensions;
using TORBENIA;
using System;


/// <summary>
/// Creates a camera that renders only the player's avatar into a RenderTexture, for previews and
/// PNG snapshots.
/// </summary>
public abstract class AvatarView : MonoBehaviour
{
	public RenderTexture RenderTexture;
	public Vector3 CameraOffsetFromAvatar = new Vector3(0f, 1.25f, 1.65f);
	public Vector3 CameraRotation = new Vector3(15f, 180f, 0f);
	public float CameraRotationDelta = 0.3f;

	protected string cameraName;
	private const int IMAGE_SIZE = 256;

	private Camera _camera;
	public Camera Camera { get { return _camera; } }

	protected virtual void Awake()
	{
		this.CheckReferenceSet(RenderTexture);
	}

	/// <summary>
	/// Only the player's avatar gets a camera, so the other members throw on a null camera for
	/// other avatars.
	/// </summary>
	void Start ()
	{
		// initialize only the view of the player avatar
		if (this.gameObject.IsPlayerAvatar())
		{
			InitilizeAvatarView();
		}
	}

	/// <summary>
	/// Starts the avatar view. Only the player's avatar object should have this function called
	/// Assuming it is being instantiated in the prefab hierarchy of the avatar
	/// </summary>
	public virtual void InitilizeAvatarView()
	{
		var goCamera = new GameObject(this.cameraName);
		goCamera.transform.parent = this.transform;
		_camera = goCamera.AddComponent<Camera>();
		// The culling mask is limited to the Avatar layer so that the scenery is left out of the
		// picture.
		_camera.cullingMask = LayerMask.GetMask(LayerName.Avatar.ToString());
		_camera.targetTexture = RenderTexture;
		_camera.clearFlags = CameraClearFlags.SolidColor;
		// A transparent clear colour keeps the PNG background see-through.
		_camera.backgroundColor = new Color(0f, 0f, 0f, 0f);	// Black and fully transparent
		ResetCameraTransform();
	}

	/// <summary>
	/// Shows the avatar view.
	/// </summary>
	/// <param name="toggle">If set to <c>true</c> toggle.</param>
	public void ShowAvatarView(bool toggle)
	{
		_camera.enabled = toggle;
	}

	/// <summary>
	/// Toggles the avatar view.
	/// </summary>
	public void ToggleAvatarView()
	{
		ShowAvatarView(!_camera.enabled);
	}

	public void Rotate(float rotationDelta)
	{
		// The camera orbits around the avatar's position about the world up axis, with the input
		// scaled by CameraRotationDelta.
		_camera.transform.RotateAround(this.transform.position, Vector3.up, rotationDelta * this.CameraRotationDelta);
	}

	public void ResetCameraTransform()
	{
		_camera.transform.localPosition = this.CameraOffsetFromAvatar;
		_camera.transform.localRotation = Quaternion.Euler(this.CameraRotation);
	}

	public void SaveImageToPNGBase64String(Action<string> onSave)
	{
		this.StartCoroutine(this.SaveImageToPNGBase64String_Coroutine(onSave));
	}

	private IEnumerator SaveImageToPNGBase64String_Coroutine(Action<string> onSave)
	{
		// The capture waits for the end of the frame, when rendering is finished and ReadPixels is
		// allowed.
		yield return new WaitForEndOfFrame();

		// The active render target is saved and then restored below; ReadPixels reads from
		// whichever target is active.
		RenderTexture currentlyActiveRenderTexture = RenderTexture.active;
		RenderTexture.active = this.Camera.targetTexture;
		this.Camera.Render();

		Texture2D pngTexture = new Texture2D(this.Camera.targetTexture.width, this.Camera.targetTexture.height);
		pngTexture.ReadPixels(new Rect(0, 0, pngTexture.width, pngTexture.height), 0, 0);
		pngTexture.Apply();
		// The output is always 256×256, whatever the texture's aspect ratio.
		TextureScale.Bilinear(pngTexture, IMAGE_SIZE, IMAGE_SIZE);

		byte[] pngBytes = pngTexture.EncodeToPNG();
		string pngBase64String = Convert.ToBase64String(pngBytes);

		RenderTexture.active = currentlyActiveRenderTexture;

		// The callback runs a frame later, not during the call.
		if (onSave != null)
		{
			onSave(pngBase64String);
		}
	}
}

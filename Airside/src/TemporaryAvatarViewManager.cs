/*
 * Keeps one off-screen avatar and a camera that renders only that avatar into renderTexture for
 * avatar views in the UI. Start builds both once and removes their layer from the main camera.
 * Later calls rotate the camera around the avatar, play animations or rebuild the avatar from
 * visual data. Callers should check IsInitialised first, because these calls use objects created
 * in Start.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;

public class TemporaryAvatarViewManager : MonoBehaviour
{
    public Vector3 CameraOffsetFromAvatar = new Vector3(0.0f, 1.0f, 1.65f);
    public Vector3 CameraRotation = new Vector3(15.0f, 180.0f, 0.0f);
    public float CameraRotationDelta = 0.3f;

    public GameObject temporaryAvatarPrefab;
    public RenderTexture renderTexture;

    private Camera _camera;
    private CharacterBuilder _characterBuilder;
    private AnimationHandler _animationHandler;
    private GameObject _temporaryAvatarInstance;

    private static TemporaryAvatarViewManager _instance;
    private bool _isInitialised;

    public static TemporaryAvatarViewManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        // The most recent Awake sets the static instance.
        _instance = this;

        this.CheckReferenceSet(renderTexture);
        this.CheckReferenceSet(temporaryAvatarPrefab);

        _isInitialised = false;
    }

    void Start()
    {
        GenerateTemporaryAvatarAndCamera();

        HideTemporaryAvatarFromMainCamera();
    }

    private void OnLevelWasLoaded(int levelId)
    {
        HideTemporaryAvatarFromMainCamera();
    }

    private void GenerateTemporaryAvatarAndCamera()
    {
        if(_temporaryAvatarInstance != null)
        {
            return;
        }

        _temporaryAvatarInstance = Instantiate(temporaryAvatarPrefab);
        _temporaryAvatarInstance.name = "AvatarViewTemporaryAvatar";
        _temporaryAvatarInstance.layer = LayerMask.NameToLayer(LayerName.TemporaryAvatarUI.ToString());
        _temporaryAvatarInstance.transform.position = Vector3.one * -1000.0f;
        _temporaryAvatarInstance.transform.parent = transform;

        SkinnedMeshCombiner skinnedMeshCombiner =_temporaryAvatarInstance.GetComponent<SkinnedMeshCombiner>();
        skinnedMeshCombiner.layerName = LayerName.TemporaryAvatarUI;

        _characterBuilder = _temporaryAvatarInstance.GetComponent<CharacterBuilder>();

        _animationHandler = _temporaryAvatarInstance.GetComponent<AnimationHandler>();

        //Generate new camera
        var cameraGameObject = new GameObject("AvatarViewCamera");
        // The camera is parented to the avatar, so the offset and rotation set in
        // ResetCameraPositionAndRotation are relative to it.
        cameraGameObject.transform.parent = _temporaryAvatarInstance.transform;
        _camera = cameraGameObject.AddComponent<Camera>();
        // The camera draws only the avatar's layer, and the transparent clear colour leaves the
        // rest of the texture see-through.
        _camera.cullingMask = LayerMask.GetMask(new string[] { LayerName.TemporaryAvatarUI.ToString() });
        _camera.clearFlags = CameraClearFlags.SolidColor;
        _camera.backgroundColor = new Color(0.0f,0.0f,0.0f,0.0f);
        _camera.targetTexture = renderTexture;
                
        ResetCameraPositionAndRotation();

        _isInitialised = true;
    }
    private void ResetCameraPositionAndRotation()
    {
        // With the defaults, the camera sits 1 up and 1.65 forward of the avatar, turned 180
        // degrees to face it and tilted 15 degrees down.
        _camera.transform.localPosition = CameraOffsetFromAvatar;
        _camera.transform.localRotation = Quaternion.Euler(CameraRotation);
    }

    private void HideTemporaryAvatarFromMainCamera()
    {
        if (Camera.main != null)
        {
            // Clearing only this layer's bit leaves the rest of the main camera's mask unchanged.
            // The step is repeated on level load because the main camera in a new scene can be a
            // different one.
            Camera.main.cullingMask &= ~LayerMask.GetMask(new string[] { LayerName.TemporaryAvatarUI.ToString() });
        }
    }

    public void ChangeCameraRotation(float rotationDelta)
    {
        // The camera orbits the avatar about world up: a delta of 10 at the default rate of 0.3
        // turns it 3 degrees. Retarget undoes the orbit built up this way.
        _camera.transform.RotateAround(_characterBuilder.transform.position, Vector3.up, rotationDelta * CameraRotationDelta);
    }
    
    public void PlayAnimation(AnimationHelper.AnimationType animation)
    {
        _animationHandler.PlayAnimation(animation, false);
    }

    public void UpdateAvatarModel(CharacterVisualData characterVisualData)
    {
        _characterBuilder.LoadDataToRebuildCharacter(characterVisualData);
    }

    public void Retarget()
    {
        HideTemporaryAvatarFromMainCamera();
        ResetCameraPositionAndRotation();
    }

    public bool IsInitialised
    {
        get { return _isInitialised; }
    }
}

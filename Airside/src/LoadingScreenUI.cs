/*
 * Runs a loading screen whose progress bar is timed, not tied to real loading. Update fills the
 * bar and slides the clouds from the elapsed time over _timeToFakeLoad. A hide request that
 * arrives before that time has passed is deferred until Update sees the time run out. Each show or
 * hide raises OnLoadingScreenStateChange.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenUI : MonoBehaviour
{
    public Image FrontClouds;
    public Image PlaneProgressImage;
    public CanvasGroup FadeGroup;
    public Scrollbar ProgressScrollbar;
    public Text RoomTransitionMessageText;
    public RectTransform SimeplPlaneParentTransform;

    public const float SHORT_TIME_TO_FAKE_LOAD = 6.0F;
    public const float LONG_TIME_TO_FAKE_LOAD = 12.0F;
    public float FrontCloudXMovement = 25.0f;

    public bool IsShowing { get; private set; }
    public event Action<bool> OnLoadingScreenStateChange;

    private bool _hideWhenReady;
    private float _elapsedTimeShowing;
    private float _timeToFakeLoad;

    public void Update()
    {
        // Keeps animating after IsShowing turns false while a deferred hide is pending.
        if (IsShowing || _hideWhenReady)
        {
            _elapsedTimeShowing += Time.deltaTime; 

            float progress = _elapsedTimeShowing / _timeToFakeLoad;
            progress = Mathf.Clamp01(progress);
            PlaneProgressImage.fillAmount = progress;
            ProgressScrollbar.value = progress;

            // Slides the clouds from -FrontCloudXMovement to +FrontCloudXMovement: with 25,
            // progress 0 gives -25, 0.5 gives 0 and 1 gives 25.
            float position = -FrontCloudXMovement + (FrontCloudXMovement * 2) * progress;
            FrontClouds.transform.localPosition = new Vector3(position, FrontClouds.transform.localPosition.y, FrontClouds.transform.localPosition.z);

            if (_hideWhenReady && _elapsedTimeShowing > _timeToFakeLoad)
            {
                EnableLoadingScreen(false);
                _hideWhenReady = false;
                IsShowing = false;
            }
        }
    }

    /// <summary>
    /// Showing restarts the timer at zero and places and scales the plane icon at random.
    /// </summary>
    public void ShowLoadingScreen(bool show, float timeToFakeLoad = SHORT_TIME_TO_FAKE_LOAD)
    {
        if (show)
        {
            _timeToFakeLoad = timeToFakeLoad;
            _hideWhenReady = false;
            _elapsedTimeShowing = 0f;
            EnableLoadingScreen(true);
            ProgressScrollbar.value = 0f;
            PlaneProgressImage.fillAmount = 0f;

            SimeplPlaneParentTransform.anchoredPosition = new Vector2(UnityEngine.Random.Range(-550, 100), 0f);
            float scale = UnityEngine.Random.Range(0.5f, 1f);
            SimeplPlaneParentTransform.localScale = new Vector3(scale, scale, scale);
        }

        IsShowing = show;

        if (!show)
        {
            // An early hide sets _hideWhenReady and returns, so Update finishes the bar before
            // closing and the room message is left unchanged.
            if (_elapsedTimeShowing < _timeToFakeLoad)
            {
                _hideWhenReady = true;
                return;
            }
            else
            {
                EnableLoadingScreen(false);
            }
        }

        // The room-to-room message is shown only when both the previous and the destination scene
        // are rooms; otherwise it is cleared.
        if (!SceneConstants.IsRoomScene(ShardManager.Instance.PreviousScene) || 
            !SceneConstants.IsRoomScene(ShardManager.Instance.DestinationScene))
        {
            RoomTransitionMessageText.text = string.Empty;
            return;
        }

        RoomTransitionMessageText.text = string.Format("{0} to {1}", ShardManager.Instance.PreviousScene, ShardManager.Instance.DestinationScene);
    }

    private void EnableLoadingScreen(bool state)
    {
        FadeGroup.gameObject.SetActive(state);

        if(OnLoadingScreenStateChange != null)
        {
            OnLoadingScreenStateChange(state);
        }
    }
}

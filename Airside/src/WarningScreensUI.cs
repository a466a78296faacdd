/*
 * Drives a modal warning panel built from a title, two message lines, up to two buttons and an
 * optional status label, all set through localisation terms taken from enum member names. Each
 * ShowWarning overload activates the panel and caches button sub-components on first use. It then
 * configures the title, the messages, the buttons or the label, and the background, in a fixed
 * order. The current title doubles as visibility state: Awake and HideWarning reset it to None,
 * and IsShowing tests for that. At most one label coroutine animates dots around the label, and it
 * is stopped on hide or destroy.
 */
using DG.Tweening;
using TORBENIA.UnityExtensions;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

	public class WarningScreensUI : MonoBehaviour
	{
		/// <summary>
		/// Member names are used as button localisation terms through ToString, so renaming a
		/// member changes the text looked up; GetButtonSprite also picks the button look from the
		/// key.
		/// </summary>
		public enum WarningButtonKeys
		{
			Ok = 0,
			Retry,
			Quit,
			Close,
			Cancel,
			Buy
		}

		/// <summary>
		/// Each member name is passed as a localisation term for a message line, so names must
		/// match the localisation data; None blanks the line instead.
		/// </summary>
		public enum WarningMessageKeys
		{
			None = 0,
			LetsRetry,
			PleaseTryLater,
			FailedGPGConnection,
			FailedGCConnection,
			NoConnectionToServer,
			FailToJoinRoom,
			RoomFull,
			LoginToGameCenterFailed,
			LoginToGooglePlayFailed,
			TakingYouBackToAnotherRoom,
            FriendInviteSuccess,
            FriendInviteFailedInvalidName,
            FriendInviteFailedInvitingSelf,
            FriendInviteFailedManagerNotReady,
            FriendInviteFailedUserNotFound,
            UnapprovedTimeHasExpired,
            ParentDidNotApprove, 
            UserCouldNotBeConfirmed,
            UserWasNotRenamed,
            FailedLinkingAccount,
            ContactCS,
            InternetConnectionLost,
            CheckInternetConnection,
            NotConnectedToWifi,
            UsingMobileData,
            FeatureRequiresParentApproval,
            FeatureRequiresParentApprovalDayLeft,
            FeatureRequiresParentApprovalDaysLeft,
            MultipleLoginDetected,
            MultipleLoginCloseHome,
            MultipleLoginCloseButton,
            LoginFailed,
            Store_AlreadyPurchased,
            Store_NotEnoughCoins,
            Store_PurchasingItem,
            Store_PurchaseTimeout,
            Store_MaxPurchased,
            AccountClosed,
            LockedConsumable,
            CantDoThatRightNow,
            LockedEmote,
            TermsOfUseInstructions,
            PrivacyPracticesInstructions,
            AirsideRulesInstructions,
            GoodieBagRewardDescription,
            VersionMismatchText,
			IAPPurchaseSuccessfulText,
			IAPPurchaseFailedText,
            PressOkToReconnect,
            HoldOnWeAreReconnecting,
            IfFailsTryAgainLater,
            LoginToGameCenterAndTryAgain,
        }

        public enum WarningLabelKeys
        {
            Retrying = 0,
            ClosingCountdown
        }

        public enum WarningLabelAnimation
        {
            None = 0,
            Dots
        }

        /// <summary>
        /// Member names become the title's localisation term, and the current value also records
        /// visibility, with None meaning hidden.
        /// </summary>
        public enum WarningTitles
        {
            None = 0,
            TransitionFailed,
            ConnectionFailed,
            FriendInvite,
            AccountNotApproved,
            UserNotConfirmed, 
            UserNotRenamed,
            LinkAccountFailed,
            InternetLost,
            ExceededCoinsForTheDay,
            ExceededAPsForTheDay,
            NoWifi,
            FeatureUnavailable,
            DoYouWantToQuit,
            MultipleLogin,
            Store_AlreadyPurchasedTitle,
            Store_NotEnoughCoinsTitle,
            Store_PleaseWait,
            Store_MaxPurchasedTitle,
            EmoteFailed,
            ConsumableFailed,
			TermsOfUse,
			PrivacyPractices,
			AirsideRules,
			GoodieBagAwarded,
			VersionMismatchTitle,
			IAPPurchaseSuccessful,
			IAPPurchaseFailed,
            ReestablishingConnection
        }

        /// <summary>
        /// Pairs a button's key, which sets its text and sprite, with the callback run when it is
        /// clicked.
        /// </summary>
        public class WarningScreenButtonInfo
        {
            public WarningButtonKeys Key;
            public System.Action OnClick;
        }
        /// <summary>
        /// A message line's key plus its format arguments; when Params is non-empty, it is passed
        /// to the Localise element together with the term.
        /// </summary>
        public class WarningScreenMessageInfo
        {
            public WarningMessageKeys Key;
            public object[] Params;
            /// <summary>
            /// Defaults to None and an empty array, so an info left unset blanks its line and takes
            /// the no-parameter path.
            /// </summary>
            public WarningScreenMessageInfo()
            {
                Key = WarningMessageKeys.None;
                Params = new object[] { };
            }
        }
        public class WarningScreenLabelInfo
        {
            public WarningLabelKeys Key;
        }

        /// <summary>
        /// Horizontal distance from centre for each button when two are shown: the first goes to
        /// +90 and the second to -90.
        /// </summary>
        public const float BUTTON_X_OFFSET = 90f;

        public Button firstButton;
        public Button secondButton;

        public Localise warningTitle;
        public Localise warningMessage1;
        public Localise warningMessage2;

        public CanvasGroup warningGroup;
        public Image warningBackground;

        public Localise warningLabel;

        public Sprite PositiveButtonSprite;
        public Sprite NegativeButtonSprite;

        /// <summary>
        /// Title of the warning on screen, or None; read by IsShowing and IsShowingScreen.
        /// </summary>
        private WarningTitles _currentScreenName;

        /// <summary>
        /// Sub-components of the two buttons, fetched by InitializeReferences on the first show and
        /// reused after that.
        /// </summary>
        private Image _firstButtonImage;
        private Image _secondButtonImage;
        private Localise _firstButtonLocalise;
        private Localise _secondButtonLocalise;
        private RectTransform _firstButtonRectTransform;
        private RectTransform _secondButtonRectTransform;

        /// <summary>
        /// Handle of the running label animation, kept so it can be stopped before another starts
        /// and on hide or destroy.
        /// </summary>
        private Coroutine _labelCoroutine;

        /// <summary>
        /// Ready-made button infos whose callbacks act on
        /// UIManager.Instance.WarningScreensInstance, not on whichever instance they are passed to.
        /// Quit calls Application.Quit, which Unity ignores in the editor, and then hides the
        /// panel.
        /// </summary>
        public static readonly WarningScreenButtonInfo APPLICATIONQUIT_BUTTONINFO = new WarningScreenButtonInfo() { Key = WarningButtonKeys.Quit, OnClick = () => {Application.Quit(); UIManager.Instance.WarningScreensInstance.HideWarning(); }};
        public static readonly WarningScreenButtonInfo HIDEWARNING_OK_BUTTONINFO = new WarningScreenButtonInfo() { Key = WarningButtonKeys.Ok, OnClick = () => { UIManager.Instance.WarningScreensInstance.HideWarning(); } };
        public static readonly WarningScreenButtonInfo HIDEWARNING_CANCEL_BUTTONINFO = new WarningScreenButtonInfo() { Key = WarningButtonKeys.Cancel, OnClick = () => { UIManager.Instance.WarningScreensInstance.HideWarning(); } };

        /// <summary>
        /// Marks nothing as showing and checks that the inspector references used below have been
        /// assigned.
        /// </summary>
        void Awake()
        {
            _currentScreenName = WarningTitles.None;

            MonobehaviourHelpers.CheckReferenceSet(this, firstButton);
            MonobehaviourHelpers.CheckReferenceSet(this, secondButton);
            MonobehaviourHelpers.CheckReferenceSet(this, warningTitle);

            MonobehaviourHelpers.CheckReferenceSet(this, warningMessage1);
            MonobehaviourHelpers.CheckReferenceSet(this, warningMessage2);

            MonobehaviourHelpers.CheckReferenceSet(this, warningGroup);
            MonobehaviourHelpers.CheckReferenceSet(this, warningBackground);

            MonobehaviourHelpers.CheckReferenceSet(this, warningLabel);
        }

        /// <summary>
        /// Makes sure any label animation coroutine is stopped and its handle cleared.
        /// </summary>
        void OnDestroy()
        {
            ResetLabelAnimation();
        }

        public WarningTitles CurrentScreenName
        {
            get
            {
                return _currentScreenName;
            }
        }

        public bool IsShowing
        {
            get
            {
                return _currentScreenName != WarningTitles.None;
            }
        }

        /// <summary>
        /// True only while a warning is up and its title equals the given one; passing None always
        /// gives false, because IsShowing is then false.
        /// </summary>
        public bool IsShowingScreen(WarningTitles title)
        {
            return (IsShowing && CurrentScreenName == title);
        }

        /// <summary>
        /// Stops the label animation before hiding so a dots loop cannot keep rewriting the label,
        /// then resets the title to None so IsShowing turns false.
        /// </summary>
        public void HideWarning()
        {
            ResetLabelAnimation();

            warningGroup.gameObject.SetActive(false);
            _currentScreenName = WarningTitles.None;
        }

        #region ShowWarningWithTitles
        /// <summary>
        /// Shows a title, two message lines with optional format arguments, and zero to two
        /// buttons. InitializeReferences must run before ConfigureButtons, which uses the cached
        /// sub-components. Passing no button infos leaves the panel without buttons.
        /// </summary>
        public void ShowWarning(WarningTitles title, WarningScreenMessageInfo messageKeysInfo1, WarningScreenMessageInfo messageKeysInfo2,
            WarningScreenButtonInfo firstButtonInfo = null, WarningScreenButtonInfo secondButtonInfo = null, float backgroundAlpha = 1)
        {
            warningGroup.gameObject.SetActive(true);

            InitializeReferences();
            ConfigureTitle(title);
            ConfigureTerms(messageKeysInfo1, messageKeysInfo2);
            ResetLabel();
            ConfigureButtons(firstButtonInfo, secondButtonInfo);
            ConfigureBackground(backgroundAlpha);
        }
        /// <summary>
        /// Same sequence for message keys without format arguments; ConfigureTerms wraps the keys
        /// into info objects.
        /// </summary>
        public void ShowWarning(WarningTitles title, WarningMessageKeys messageKeysTerm1, WarningMessageKeys messageKeysTerm2,
            WarningScreenButtonInfo firstButtonInfo = null, WarningScreenButtonInfo secondButtonInfo = null, float backgroundAlpha = 1)
        {
            warningGroup.gameObject.SetActive(true);

            InitializeReferences();
            ConfigureTitle(title);
            ConfigureTerms(messageKeysTerm1, messageKeysTerm2);
            ResetLabel();
            ConfigureButtons(firstButtonInfo, secondButtonInfo);
            ConfigureBackground(backgroundAlpha);
        }

        /// <summary>
        /// Variant with no buttons that shows the status label instead, optionally animated;
        /// ResetButtons hides both buttons and drops their listeners, while InitializeReferences
        /// still fills the caches for later shows.
        /// </summary>
        public void ShowWarning(WarningTitles title, WarningMessageKeys messageKeysTerm1, WarningMessageKeys messageKeysTerm2, WarningLabelKeys labelKey,
            WarningLabelAnimation labelAnimation = WarningLabelAnimation.None, float backgroundAlpha = 1)
        {
            warningGroup.gameObject.SetActive(true);

            InitializeReferences();

            ConfigureTitle(title);
            ConfigureTerms(messageKeysTerm1, messageKeysTerm2);
            ResetButtons();
            ConfigureLabel(labelKey, labelAnimation);
            ConfigureBackground(backgroundAlpha);
        }
        #endregion

        #region ShowWarningPrivateMethods
        /// <summary>
        /// Quit, Close and Buy get the negative sprite, and Ok, Retry and Cancel the positive one.
        /// Any other value, such as an integer cast to the enum, logs a warning and falls back to
        /// positive.
        /// </summary>
        private Sprite GetButtonSprite(WarningButtonKeys key)
        {
            switch (key)
            {
                case WarningButtonKeys.Quit:
                case WarningButtonKeys.Close:
                case WarningButtonKeys.Buy:
                    {
                        return NegativeButtonSprite;
                    }
                case WarningButtonKeys.Ok:
                case WarningButtonKeys.Retry:
                case WarningButtonKeys.Cancel:
                    {
                        return PositiveButtonSprite;
                    }

            }

            TORBENIADebug.LogWarningFormat("WarningScreensUI.GetButtonSprite - No sprite mapped for Button {0}", key);
            return PositiveButtonSprite;
        }

        #region References
        /// <summary>
        /// Looks up each cached component only while its field is null, so the lookups run on the
        /// first show and again only if a cached component has been destroyed, which Unity's null
        /// check reports as null.
        /// </summary>
        private void InitializeReferences()
        {
            if (_firstButtonImage == null)
            {
                _firstButtonImage = firstButton.CheckComponentExists<Image>();
            }
            if (_secondButtonImage == null)
            {
                _secondButtonImage = secondButton.CheckComponentExists<Image>();
            }

            if (_firstButtonLocalise == null)
            {
                _firstButtonLocalise = firstButton.CheckChildComponentExists<Localise>();
            }
            if (_secondButtonLocalise == null)
            {
                _secondButtonLocalise = secondButton.CheckChildComponentExists<Localise>();
            }

            if(_firstButtonRectTransform == null)
            {
                _firstButtonRectTransform = firstButton.CheckChildComponentExists<RectTransform>();
            }
            if (_secondButtonRectTransform == null)
            {
                _secondButtonRectTransform = secondButton.CheckChildComponentExists<RectTransform>();
            }
        }
        #endregion

        #region Title
        /// <summary>
        /// Records the title as the current screen and uses its member name as the term; for
        /// example, InternetLost gives the term InternetLost.
        /// </summary>
        private void ConfigureTitle(WarningTitles title)
        {
            _currentScreenName = title;
            warningTitle.LocalisationTerm = title.ToString();
        }
        #endregion

        #region Terms
        /// <summary>
        /// Wraps bare keys into info objects whose Params is the empty default array, so
        /// ConfigureTerm takes its no-parameter branch for them.
        /// </summary>
        private void ConfigureTerms(WarningMessageKeys messageKeysTerm1, WarningMessageKeys messageKeysTerm2)
        {
            WarningScreenMessageInfo messageKeysTerm1Info = new WarningScreenMessageInfo() { Key = messageKeysTerm1 };
            WarningScreenMessageInfo messageKeysTerm2Info = new WarningScreenMessageInfo() { Key = messageKeysTerm2 };

            ConfigureTerms(messageKeysTerm1Info, messageKeysTerm2Info);
        }

        private void ConfigureTerms(WarningScreenMessageInfo messageKeysInfo1, WarningScreenMessageInfo messageKeysInfo2)
        {
            ConfigureTerm(warningMessage1, messageKeysInfo1);
            ConfigureTerm(warningMessage2, messageKeysInfo2);
        }

        /// <summary>
        /// None blanks the element's text without setting a term. With arguments, Params is
        /// assigned before LocalisationTerm; without them only the term is set, and the element's
        /// Params is not touched.
        /// </summary>
        private void ConfigureTerm(Localise localiseElement, WarningScreenMessageInfo messageKeysInfo)
        {
            if (messageKeysInfo.Key == WarningMessageKeys.None)
            {
                localiseElement.Text = string.Empty;
            }
            else if (messageKeysInfo.Params != null && messageKeysInfo.Params.Length > 0)
            {
                localiseElement.Params = messageKeysInfo.Params;
                localiseElement.LocalisationTerm = messageKeysInfo.Key.ToString();
            }
            else
            {
                localiseElement.LocalisationTerm = messageKeysInfo.Key.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Hides both buttons and removes the listeners added at runtime, so callbacks from an
        /// earlier warning cannot fire on the next one.
        /// </summary>
        private void ResetButtons()
        {
            firstButton.gameObject.SetActive(false);
            firstButton.onClick.RemoveAllListeners();

            secondButton.gameObject.SetActive(false);
            secondButton.onClick.RemoveAllListeners();
        }
        /// <summary>
        /// Starts from ResetButtons, then enables only the buttons that have info, setting text
        /// from the key name, sprite from GetButtonSprite and a click listener. A lone first button
        /// is centred at x = 0. With two buttons, the first moves to x = +90 and the second to x =
        /// -90, each keeping its y and z.
        /// </summary>
        private void ConfigureButtons(WarningScreenButtonInfo firstButtonInfo, WarningScreenButtonInfo secondButtonInfo)
        {
            ResetButtons();

            if (firstButtonInfo != null)
            {
                firstButton.gameObject.SetActive(true);
                _firstButtonLocalise.LocalisationTerm = firstButtonInfo.Key.ToString();
                _firstButtonImage.sprite = GetButtonSprite(firstButtonInfo.Key);
                // The lambda reads OnClick when the click happens, so it runs whatever delegate
                // the info holds at that moment.
                firstButton.onClick.AddListener(() =>
                {
                    firstButtonInfo.OnClick();
                });

                if (secondButtonInfo == null)
                {
                    Vector3 buttonPosition = _firstButtonRectTransform.localPosition;
                    buttonPosition.x = 0;
                    _firstButtonRectTransform.localPosition = buttonPosition;
                }
                else
                {
                    Vector3 buttonPosition = _firstButtonRectTransform.localPosition;
                    buttonPosition.x = BUTTON_X_OFFSET;
                    _firstButtonRectTransform.localPosition = buttonPosition;
                }
            }

            if (secondButtonInfo != null)
            {
                secondButton.gameObject.SetActive(true);
                _secondButtonLocalise.LocalisationTerm = secondButtonInfo.Key.ToString();
                _secondButtonImage.sprite = GetButtonSprite(secondButtonInfo.Key);
                secondButton.onClick.AddListener(() =>
                {
                    secondButtonInfo.OnClick();
                });

                Vector3 buttonPosition = _secondButtonRectTransform.localPosition;
                buttonPosition.x = -BUTTON_X_OFFSET;
                _secondButtonRectTransform.localPosition = buttonPosition;
            }
        }

        /// <summary>
        /// Caps the background alpha at 0.705 while keeping its RGB: the default 1 becomes 0.705,
        /// while 0.3 stays 0.3.
        /// </summary>
        private void ConfigureBackground(float backgroundAlpha)
        {
            Color col = warningBackground.color;
            col.a = Mathf.Min(backgroundAlpha, 0.705f);
            warningBackground.color = col;
        }

        #region Label
        /// <summary>
        /// Hides the status label for the ShowWarning variants that use buttons.
        /// </summary>
        private void ResetLabel()
        {
            warningLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the label, and starts the coroutine only when an animation style is requested.
        /// </summary>
        private void ConfigureLabel(WarningLabelKeys labelKey, WarningLabelAnimation labelAnimation)
        {
            warningLabel.gameObject.SetActive(true);

            if (labelAnimation != WarningLabelAnimation.None)
            {
                StartLabelAnimation(labelKey, labelAnimation);
            }
        }
        #endregion
        #region LabelAnimations
        /// <summary>
        /// Stops the tracked coroutine, if any, and clears the handle so a later call does nothing.
        /// </summary>
        private void ResetLabelAnimation()
        {
            if (_labelCoroutine != null)
            {
                StopCoroutine(_labelCoroutine);
                _labelCoroutine = null;
            }
        }

        /// <summary>
        /// Stops any previous animation first, so at most one coroutine writes to the label.
        /// </summary>
        private void StartLabelAnimation(WarningLabelKeys labelKey, WarningLabelAnimation labelAnimation)
        {
            ResetLabelAnimation();
            _labelCoroutine = StartCoroutine(StartLabelAnimation_Coroutine(labelKey, labelAnimation));
        }

        /// <summary>
        /// Loops until stopped. For Dots it sets the term and waits a second, then wraps the
        /// label's current text three times, one second apart: a text T becomes . T ., then .. T
        /// .., then ... T .... After that the term is set again and the cycle restarts.
        /// </summary>
        IEnumerator StartLabelAnimation_Coroutine(WarningLabelKeys labelKey, WarningLabelAnimation labelAnimation)
        {
            while (true)
            {
                switch (labelAnimation)
                {
                    case WarningLabelAnimation.Dots:
                        {
                            warningLabel.LocalisationTerm = labelKey.ToString();
                            yield return new WaitForSeconds(1f);

                            string dotFormatString = string.Empty;

                            for (int i = 0; i < 3; i++)
                            {
                                // The first pass puts a space between the text and the dots; later
                                // passes add one dot on each side with no space.
                                dotFormatString = (i == 0) ? ". {0} ." : ".{0}.";
                                warningLabel.Text = string.Format(dotFormatString, warningLabel.Text);

                                yield return new WaitForSeconds(1f);
                            }

                            // This break leaves only the switch, so the while loop begins the next
                            // cycle.
                            break;
                        }
                    default:
                    case WarningLabelAnimation.None:
                        {
                            TORBENIADebug.Log("WarningScreenUI.StartLabelAnimation_Coroutine - Should not be here!");
                            break;
                        }
                }
            }
        }
        #endregion
        #endregion
    }

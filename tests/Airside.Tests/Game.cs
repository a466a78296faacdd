using System;
using System.IO;
using System.Net;
using System.Threading;
using ExitGames.Client.Photon.Chat;
using PlayFab.Server;
using TORBENIA.Airside.CommonCode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Airside.Tests
{
    /// <summary>
    /// The program from its start as a player drives it on the host (host/Program.cs): the boot and a
    /// relaunch on the same device, typed lines, a new guest's walk from the login through character
    /// creation and Play into the first room (the Workshop), trips to other rooms, taps on the screen,
    /// the parent's approval, the parental math gate and the membership; and the objects a scene or
    /// an asset would hold, which a test builds as they are in the project.
    /// </summary>
    public static class Game
    {
        public const string Name = "CaptainZed";
        public const string ParentEmail = "parent@example.com";

        static GameObject _prefabs;

        /// <summary>Boots the game (waiting while another run holds the ParentView port).</summary>
        public static void Boot()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Program.Boot();
                    return;
                }
                catch (HttpListenerException) when (attempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>Quits and starts the program again: a new process on the same device and servers.</summary>
        public static void Relaunch()
        {
            Program.Shutdown();
            string prefsFile = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            string prefs = File.ReadAllText(prefsFile);
            UnityRuntime.Reset();
            PhotonServer.Reset();
            ChatServer.Reset();
            File.WriteAllText(prefsFile, prefs);
            Boot();
        }

        /// <summary>Typed lines, each followed by a frame.</summary>
        public static void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Do(line);
            }
        }

        /// <summary>Runs frames until the condition holds; not getting there in the game time fails the test.</summary>
        public static void Until(Func<bool> condition, float seconds = 30f)
        {
            if (!World.WaitUntil(condition, seconds))
            {
                throw new TimeoutException("The program did not get there in " + seconds + " s of game time.");
            }
        }

        public static string Scene
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        /// <summary>In a room, chat and friends up, with the HUD taking taps (its Buy button).</summary>
        public static bool InRoom
        {
            get
            {
                if (ApplicationManager.Instance.ConnectionState != GameConstants.ConnectionState.ConnectedToChannels || !PhotonNetwork.inRoom
                    || PlayerAPI.Instance == null || !CommManager.Instance.IsConnected || !FriendsManager.Instance.IsReady
                    || UIManager.Instance.LoadingScreenUIInstance.IsShowing)
                {
                    return false;
                }
                BuyButtonUI buy = UIManager.Instance.GetComponentInChildren<BuyButtonUI>(true);
                return buy != null && Tappable(buy.Button);
            }
        }

        /// <summary>As the event system sees it: the control and every canvas group above it take input.</summary>
        public static bool Tappable(Selectable control)
        {
            if (!control.gameObject.activeInHierarchy || !control.interactable)
            {
                return false;
            }
            for (Transform t = control.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A new guest, into the first step of character creation.</summary>
        public static void RegisterGuest()
        {
            Do("click GuestRegisterButton");
            Until(() => Scene == "CharacterCreation" && CharacterCreationFlow.Instance != null);
        }

        /// <summary>Through character creation to the name step: a boy, the skin and hair colours given, else the defaults.</summary>
        public static void ToNameStep(string skinColor = null, string hairColor = null)
        {
            Do("click BoyButton");
            if (skinColor != null)
            {
                Do("toggle " + skinColor + "/Toggle");
            }
            Do("click nextScreenButton");
            if (hairColor != null)
            {
                Do("toggle " + hairColor + "/Toggle");
            }
            Do("click nextScreenButton");
        }

        /// <summary>Name, parent e-mail, the three agreements, welcome, Play: the logged-in screen.</summary>
        public static void CreateCharacter(string skinColor = null, string hairColor = null)
        {
            ToNameStep(skinColor, hairColor);
            Do("type NameInputField " + Name, "type ParentEmailInputField " + ParentEmail,
               "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
               "click nextScreenButton", "click WelcomeScreenStartPlayButton");
            Until(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing);
        }

        /// <summary>The logged-in screen's Play: into the first room.</summary>
        public static void PlayIntoRoom()
        {
            Do("click LoggedInUI/PlayButton");
            Until(() => InRoom);
        }

        /// <summary>
        /// A new guest makes a character and plays into the Workshop: the first player of a new shard,
        /// its master client. Boot first, and put in place what the project's assets hold.
        /// </summary>
        public static PlayerAPI NewGuestIntoRoom()
        {
            RegisterGuest();
            CreateCharacter();
            PlayIntoRoom();
            return PlayerAPI.Instance;
        }

        /// <summary>Travels to another room of the shard, as the map does; returns once the player is in it.</summary>
        public static void TravelTo(SceneConstants.Scene room)
        {
            ShardManager.Instance.SwitchRoom(room);
            Until(() => ShardManager.Instance.DestinationScene == room && Scene == SceneConstants.GetSceneName(room) && InRoom);
        }

        /// <summary>The room's scene as the host builds it, with the given objects of its own on top.</summary>
        public static void AddToRoom(SceneConstants.Scene scene, Action build)
        {
            UnityRuntime.RegisterScene(SceneConstants.GetSceneName(scene), () =>
            {
                Program.BuildRoomScene(scene);
                build();
            });
        }

        /// <summary>Runs once the first room's channels are up, when the airport has spawned its NPCs, planes and vehicles, before their Start (to build their FSMs).</summary>
        public static void OnSpawned(Action build)
        {
            Action<GameConstants.ConnectionState> handler = null;
            handler = state =>
            {
                if (state == GameConstants.ConnectionState.ConnectedToChannels)
                {
                    ApplicationManager.Instance.OnConnectionStateChanged -= handler;
                    build();
                }
            };
            ApplicationManager.Instance.OnConnectionStateChanged += handler;
        }

        /// <summary>
        /// The parent approves the account (their service writes it to the player's server data)
        /// while the app is in the background; back in the app, the game reconnects and reads it.
        /// </summary>
        public static void ApprovedByParent()
        {
            PlayFabServer.SetUserReadOnlyData(PlayerDataManager.Instance.PlayFabId, "AccountStatus", ApprovalStatus.Approved.ToString());
            UnityRuntime.Broadcast("OnApplicationPause", true);
            UnityRuntime.Step(World.FrameTime);
            UnityRuntime.Broadcast("OnApplicationPause", false);
            Until(() => !InRoom);
            Until(() => InRoom && PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Approved);
        }

        /// <summary>
        /// The approved player buys the one-time membership in the shop, the store answering paid
        /// (the test's own call), and presses OK; the game reconnects and reads the membership.
        /// </summary>
        public static void BecomeMember()
        {
            ApprovedByParent();
            Billing.BillingStore.SetNextPurchasePaidForTests();
            Do("click BuyButton", "toggle MembershipTab", "click Membership");
            AnswerMathGate();
            Until(() => UIManager.Instance.WarningScreensInstance.IsShowing);
            Do("click WarningScreensUI/firstButton");
            Until(() => InRoom && PlayerDataManager.Instance.IsMember);
        }

        /// <summary>The answer to the sum the parental math gate shows ("7 + 3 - 2 = ").</summary>
        public static int MathGateAnswer()
        {
            string[] parts = UIManager.Instance.MathGateUIInstance.MathText.text.Split(' ');
            int result = int.Parse(parts[0]);
            for (int i = 1; parts[i] != "="; i += 2)
            {
                result += (parts[i] == "+" ? 1 : -1) * int.Parse(parts[i + 1]);
            }
            return result;
        }

        /// <summary>Types an answer to the math gate's sum and submits it.</summary>
        public static void AnswerMathGate(bool right = true)
        {
            int answer = MathGateAnswer();
            Do("type MathGateUI/InputText " + (right ? answer : answer + 1), "click MathGateUI/SubmitButton");
        }

        /// <summary>One finger (or more) in a phase at screen points, as the touch screen reports it, then a frame.</summary>
        public static void Touch(TouchPhase phase, params Vector2[] fingers)
        {
            Input.SetTouches(Array.ConvertAll(fingers, p => new Touch { position = p, phase = phase }));
            UnityRuntime.Step(World.FrameTime);
        }

        /// <summary>A short tap of one finger at a screen point.</summary>
        public static void Tap(Vector2 screenPoint)
        {
            Touch(TouchPhase.Began, screenPoint);
            Touch(TouchPhase.Ended, screenPoint);
        }

        /// <summary>A new prefab: kept outside the scenes, switched off, as assets are.</summary>
        public static GameObject Prefab(string name)
        {
            if (_prefabs == null)
            {
                _prefabs = new GameObject("TestPrefabs");
                _prefabs.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_prefabs);
            }
            return Child(_prefabs, name);
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>A part of a screen: a child with its rect and the component.</summary>
        public static T Part<T>(GameObject parent, string name) where T : Component
        {
            GameObject part = new GameObject(name, typeof(RectTransform));
            part.transform.SetParent(parent.transform, false);
            return part.GetComponent<T>() ?? part.AddComponent<T>();
        }
    }

    /// <summary>A test on the booted game: fresh engine and servers first, shut down after (the ParentView port is freed).</summary>
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            World.Reset();
            Game.Boot();
        }

        public virtual void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }
    }
}

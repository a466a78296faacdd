using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.Account
{
    /// <summary>The options in the phone: language, credits, Google account linking, volumes.</summary>
    [Collection("Engine")]
    public class OptionsTests : IDisposable
    {
        public OptionsTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }

        static OptionsUI Options
        {
            get { return UIManager.Instance.SmartphoneUIInstance.GetComponent<OptionsUI>(); }
        }

        static Image Highlighter(string language)
        {
            return GameObject.Find(language + "Button").GetComponent<ChangeLanguageButton>().showSelectedImage;
        }

        [Fact]
        public void PhoneOptionsSwitchLanguageShowCreditsAndLinkGoogle()
        {
            Returning.Guest(daysAgo: 3, status: "Approved");
            Assert.True(Returning.Continue(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing));
            Game.PlayIntoRoom();

            Program.Do("click SmartphoneButtonUI");
            Program.Do("toggle OptionsToggle");
            // A guest on Android is offered Google linking, not Game Center.
            Assert.True(Options.LinkGooglePlayAccountButton.gameObject.activeInHierarchy);
            Assert.False(Options.LinkGameCentreAccountButton.gameObject.activeInHierarchy);
            Assert.True(Highlighter("English").enabled);

            Program.Do("click SpanishButton");
            Assert.Equal("Spanish", LocalisationManager.Instance.CurrentLanguage);
            Assert.True(Highlighter("Spanish").enabled);
            Assert.False(Highlighter("English").enabled);
            Assert.StartsWith("Correo de tus padres:", Options.ParentEmailText.text);

            // The credits follow the language: one line, in the language now chosen.
            Program.Do("click CreditsButton");
            Text credits = GameObject.Find("CreditsText").GetComponent<Text>();
            Assert.Equal("Hecho por the Airside team", credits.text);
            Program.Do("click EnglishButton");
            Assert.Equal("Made by the Airside team", credits.text);

            Program.Do("click LinkGooglePlayAccountButton");
            Assert.True(World.WaitUntil(() => !ApplicationManager.Instance.IsLoggedInAsGuest));
            Assert.False(Options.LinkGooglePlayAccountButton.interactable);
            Assert.Equal("False", PlayerPrefs.GetString("IsLoggedWithGuestAccount"));
        }

        [Fact]
        public void VolumesStartFullGoToTheMixerAndMuteToSilenceAndRemindersGoOff()
        {
            int[] earlier = Prime31.EtceteraAndroid.Scheduled.Keys.ToArray();
            Returning.Guest(daysAgo: 3, status: "Approved");
            Assert.True(Returning.Continue(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing));
            Game.PlayIntoRoom();
            UnityEngine.Audio.AudioMixer mixer = AudioManager.Instance.AudioMixerInstance;
            float volume;

            // Nothing saved yet: every volume starts full.
            Game.Do("click SmartphoneButtonUI", "toggle OptionsToggle");
            // The room's sound effects fade in for a second after arriving.
            World.Wait(1.1f);
            Assert.True(mixer.GetFloat("musicVolume", out volume) && volume == 0);
            Assert.Equal(0f, PlayerPrefs.GetFloat("VOVolume", -1));

            Game.Do("type SoundEffectSlider -12");
            Assert.True(mixer.GetFloat("sfxVolume", out volume) && volume == -12);
            Assert.Equal(-12f, PlayerPrefs.GetFloat("SFXVolume"));

            // Muted at the slider's end: the mixer is silenced at -80 dB, the slider's value is kept.
            Game.Do("click MuteMusicButton");
            Assert.True(mixer.GetFloat("musicVolume", out volume) && volume == -80);
            Assert.Equal(-40f, PlayerPrefs.GetFloat("MusicVolume"));

            // Shown again, the saved volumes come back.
            Game.Do("toggle FriendsToggle", "toggle OptionsToggle");
            Assert.Equal(-12f, Options.SoundEffectSlider.value);
            Assert.Equal(-40f, Options.MusicSlider.value);

            // The reminders switched off are cancelled on the device.
            Assert.NotEmpty(Prime31.EtceteraAndroid.Scheduled.Keys.Except(earlier));
            Game.Do("toggle NotificationToggle");
            Assert.Empty(Prime31.EtceteraAndroid.Scheduled.Keys.Except(earlier));
        }
    }
}

/*
 * Checks the localisation manager from start to finish: terms load when the game boots, labels
 * redraw when the language changes, and chat phrase categories appear once a returning guest's
 * login has finished. Each test boots or resumes the game on a freshly reset world and shuts it
 * down afterwards. The Engine collection keeps these tests from running at the same time as the
 * other tests that share the same static world.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Account
{
    /// <summary>Localisation (LocalisationManager over the terms sheet, Localise labels).</summary>
    [Collection("Engine")]
    public class LocalisationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public LocalisationTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            // Runs after every test: the program is shut down and then the world is reset again,
            // whatever the test left behind.
            Program.Shutdown();
            World.Reset();
        }

        [Fact]
        public void TermsLoadAtBootAndTheLoginScreenFollowsTheLanguage()
        {
            Game.Boot();
            LocalisationManager manager = LocalisationManager.Instance;
            Localise connectionText = UnityEngine.Object.FindObjectOfType<LoginUI>().ConnectionStateText;
            Assert.Equal("English", manager.CurrentLanguage);
            Assert.Equal("Press Login to start playing", connectionText.Text);

            // Names are matched whatever their case and kept as the sheet spells them.
            manager.SetLanguage("spanish");

            Assert.Equal("Spanish", manager.CurrentLanguage);
            // The choice is also saved to player preferences under this key, with the spelling the
            // sheet uses.
            Assert.Equal("Spanish", PlayerPrefs.GetString("I2 Language"));
            Assert.Equal("Pulsa Entrar para empezar a jugar", connectionText.Text);
        }

        [Fact]
        public void LabelsTranslateTheirTermWithParamsAndOnlyOnRealChanges()
        {
            Game.Boot();
            LocalisationManager manager = LocalisationManager.Instance;
            int changes = 0;
            manager.OnLanguageChanged += () => changes++;

            Localise greeting = new GameObject("Greeting").AddComponent<Localise>();
            greeting.localisationTerm = "LoggedInAs";
            greeting.Params = new object[] { "CaptainZed" };
            Localise fixedText = new GameObject("Fixed").AddComponent<Localise>();
            fixedText.isNotLocalised = true;
            fixedText.localisationTerm = "Ok";
            fixedText.Text = "v1.0.0";
            // Waits one frame before reading the labels. The greeting must show its translation
            // with the parameter filled in, and the label marked not localised must keep the text
            // set on it.
            World.Wait(World.FrameTime);
            Assert.Equal("Logged in as CaptainZed", greeting.Text);
            Assert.Equal("v1.0.0", fixedText.Text);

            // An unknown language and the language already in use change nothing.
            manager.SetLanguage("Klingon");
            // Setting the property to the language already in use must not raise OnLanguageChanged
            // either, so the counter stays at zero.
            manager.CurrentLanguage = "English";
            Assert.Equal(0, changes);
            Assert.Equal("English", manager.CurrentLanguage);

            manager.SetLanguage("Spanish");
            Assert.Equal(1, changes);
            Assert.Equal("Sesión iniciada como CaptainZed", greeting.Text);
            Assert.Equal("v1.0.0", fixedText.Text);

            // A term set from code is shown at once; a term missing from the sheet shows nothing.
            fixedText.LocalisationTerm = "Ok";
            // The Ok term is translated even though this label was marked not localised.
            Assert.Equal("Aceptar", fixedText.Text);
            // Params are emptied first so the unknown term is checked on its own.
            greeting.Params = new object[0];
            greeting.LocalisationTerm = "NoSuchTerm";
            Assert.Equal(string.Empty, greeting.Text);
        }

        [Fact]
        public void ChatPhraseCategoriesComeFromTheOwnedPacks()
        {
            Returning.Guest(daysAgo: 3, status: "Approved");
            LocalisationManager manager = LocalisationManager.Instance;
            // The manager has not initialised before the login is continued.
            Assert.False(manager.Initialized);

            Assert.True(Returning.Continue(() => manager.Initialized));

            // The keys are sorted before comparing, so dictionary order does not matter. The
            // phrases of one category are compared in order.
            Assert.Equal(new[] { "Airport", "Greetings" }, manager.Categories.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "PhraseChat_Basic_Greetings_Hello", "PhraseChat_Basic_Greetings_Bye", "PhraseChat_Basic_Greetings_Thanks" },
                manager.Categories["Greetings"]);
        }
    }
}

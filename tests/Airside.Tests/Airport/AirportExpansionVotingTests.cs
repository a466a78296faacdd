/*
 * Builds the airport expansion voting board in code and drives it through a guest who joins the
 * Workshop room, with a ChatPeer as a roommate recording what the room is told. BuildBoard is
 * handed to Game.AddToRoom, and the tests then read the board through _board, _cards and
 * _completed. The first test spends the guest's airport points one press at a time and checks the
 * server's count, each card's progress and every UpdateContributionDataMessage. The second
 * publishes an option list as the roommate and follows the completed card's countdown back to the
 * open options.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using States = AirportExpansionVotingManager.VotingOptionStates;

namespace Airside.Tests.Airport
{
    /// <summary>The airport expansion voting board in a room.</summary>
    [Collection("Engine")]
    public class AirportExpansionVotingTests : GameTest
    {
        /// <summary>
        /// Set by BuildBoard; the tests read the board's state, each card's progress and visibility
        /// through these.
        /// </summary>
        AirportExpansionVotingUI _board;
        AirportExpansionVotingOptionUI[] _cards;
        AirportExpansionVotingCompletedUI _completed;

        // The board as the room holds it: the four panels, three option cards, the completed card.
        void BuildBoard()
        {
            GameObject go = new GameObject("VotingBoard", typeof(RectTransform));
            _board = go.AddComponent<AirportExpansionVotingUI>(); // brings its manager (RequireComponent)
            _board.lookAtTransform = Game.Child(go, "LookAt").transform;
            _board.lookAtTrigger = Panel(go, "LookAtTrigger");
            _board.exitVotingButton = Panel(go, "ExitButton");
            _board.votingLoadingUIElement = Panel(go, "Loading");
            _board.votingClosedUIElement = Panel(go, "Closed");
            _board.votingInProgressUIElement = Panel(go, "InProgress");
            // Three cards, Option0 to Option2, under the in-progress panel; the tests address them
            // by index, and CardNames keeps this order.
            _cards = Enumerable.Range(0, 3).Select(i =>
            {
                GameObject card = new GameObject("Option" + i, typeof(RectTransform));
                card.transform.SetParent(_board.votingInProgressUIElement.transform, false);
                var option = card.AddComponent<AirportExpansionVotingOptionUI>();
                option.progressBarForegroundImage = Game.Child(card, "Progress").AddComponent<Image>();
                option.votingOptionImage = Game.Child(card, "Picture").AddComponent<Image>();
                option.votingOptionName = Game.Child(card, "Name").AddComponent<Text>();
                option.purchaseButton = Game.Child(card, "Purchase").AddComponent<Button>();
                option.contributeButton = Game.Child(card, "Contribute").AddComponent<Button>();
                // The tests press cards through onClick.Invoke, which reaches
                // OnContributeButtonPressed only through this listener.
                option.contributeButton.onClick.AddListener(option.OnContributeButtonPressed);
                return option;
            }).ToArray();
            _board.votingCompletedUIElement = Panel(go, "Completed");
            // The completed card sits on the Completed panel's own GameObject, so its Picture,
            // Name and Timer children hang under that panel.
            _completed = _board.votingCompletedUIElement.gameObject.AddComponent<AirportExpansionVotingCompletedUI>();
            _completed.votingOptionImage = Game.Child(_completed.gameObject, "Picture").AddComponent<Image>();
            _completed.votingOptionName = Game.Child(_completed.gameObject, "Name").AddComponent<Text>();
            _completed.timer = Game.Child(_completed.gameObject, "Timer").AddComponent<Text>();
        }

        /// <summary>
        /// Each panel is a named child carrying a CanvasGroup; the first test reads the in-progress
        /// panel's alpha.
        /// </summary>
        static CanvasGroup Panel(GameObject board, string name) => Game.Child(board, name).AddComponent<CanvasGroup>();

        /// <summary>
        /// Only active cards, in card order, each named by its VotingOption, so hidden cards drop
        /// out of the comparison.
        /// </summary>
        string[] CardNames => _cards.Where(c => c.gameObject.activeSelf).Select(c => c.VotingOption).ToArray();

        [Fact]
        public void RoomJoinShowsOpenOptionsAndContributionsReachServerAndRoom()
        {
            // BuildBoard runs for the Workshop scene, so the board is in that room when the guest
            // joins it.
            Game.AddToRoom(SceneConstants.Scene.Workshop, BuildBoard);
            Game.NewGuestIntoRoom();
            // Listens on the Workshop channel; its Public list holds what the room was told.
            var roommate = new ChatPeer("P-ROOMMATE", "Workshop");

            // Joining the room fetches the vote: the first three open options, in the board's order.
            Assert.True(World.WaitUntil(() => _board.State == AirportExpansionVotingUI.VotingUIState.InProgress, 2f));
            Assert.Equal(new[] { "EmergencyBuilding01", "EntranceLobby", "Hangar01" }, CardNames);
            // After a little over a second the in-progress panel is expected to be fully shown,
            // with alpha 1.
            World.Wait(1.1f);
            Assert.Equal(1f, _board.votingInProgressUIElement.alpha);
            // Every point is spent below, so the message count at the end equals this number.
            int points = PlayerDataManager.Instance.AirportPoints;
            Assert.True(points > 0);
            Assert.True(_cards[0].contributeButton.gameObject.activeSelf);

            // One point to the first option: the server takes it, the card fills, the room hears of it.
            _cards[0].contributeButton.onClick.Invoke();
            Assert.True(World.WaitUntil(() => PlayerDataManager.Instance.AirportPoints == points - 1, 2f));
            // One point toward a 200-point option: 1 / 200 = 0.005, compared to four decimals.
            Assert.Equal(1f / 200f, _cards[0].Progress, 4);
            UpdateContributionDataMessage told = Assert.Single(roommate.Public<UpdateContributionDataMessage>());
            Assert.Equal(States.Active, told.airportExpansionVotingOptions[0].votingOptionState);
            Assert.Equal(1f / 200f, told.airportExpansionVotingOptions[0].percentageCompleted, 4);

            // Spent out, a press asks the server nothing and offers the purchase instead.
            for (int i = points - 1; i > 0; i--)
            {
                // Each press waits for the balance to reach i - 1 before the next; with points =
                // 3, i runs 2 then 1, waiting for 1 then 0, so card 1 gets two presses.
                _cards[1].contributeButton.onClick.Invoke();
                Assert.True(World.WaitUntil(() => PlayerDataManager.Instance.AirportPoints == i - 1, 2f));
            }
            Assert.True(_cards[1].purchaseButton.gameObject.activeSelf);
            // Card 1 got points - 1 points toward 300; with points = 3 that is 2 / 300, about
            // 0.0067.
            Assert.Equal((points - 1) / 300f, _cards[1].Progress, 4);
            // With no points left this press must not reach the server, so a fixed wait replaces
            // WaitUntil and the progress stays 0.
            _cards[2].contributeButton.onClick.Invoke();
            World.Wait(1f);
            Assert.True(_cards[2].purchaseButton.gameObject.activeSelf);
            Assert.Equal(0f, _cards[2].Progress);
            // One message for card 0 plus points - 1 for card 1 makes points; the press at zero
            // added none.
            Assert.Equal(points, roommate.Public<UpdateContributionDataMessage>().Count);
        }

        [Fact]
        public void AnOptionCompletedInTheRoomShowsItsCountdownThenTheOpenOptions()
        {
            Game.AddToRoom(SceneConstants.Scene.Workshop, BuildBoard);
            Game.NewGuestIntoRoom();
            var roommate = new ChatPeer("P-ROOMMATE", "Workshop");
            Assert.True(World.WaitUntil(() => _board.State == AirportExpansionVotingUI.VotingUIState.InProgress, 2f));

            // Five options in the board's order; the first three stay Active, the fourth is
            // Disabled and the fifth is Completed with 3 s left.
            string[] names = { "EmergencyBuilding01", "EntranceLobby", "Hangar01", "TerminalBuilding02", "WaitingArea" };
            AirportExpansionVotingType[] options = names.Select(n => new AirportExpansionVotingType { VotingOptionName = n, votingOptionState = States.Active }).ToArray();
            options[3].votingOptionState = States.Disabled;
            options[4].votingOptionState = States.Completed;
            options[4].percentageCompleted = 1f;
            options[4].timeLeftToActivateInSeconds = 3;
            roommate.Publish("Workshop", new UpdateContributionDataMessage { airportExpansionVotingOptions = options });
            World.Wait(0.2f);
            Assert.Equal(AirportExpansionVotingUI.VotingUIState.Completed, _board.State);
            Assert.Equal("WaitingArea", _completed.VotingOption);
            // The 3 s countdown has barely started, so the timer reads 2 or 3.
            Assert.InRange(int.Parse(_completed.timer.text), 2, 3);

            // The countdown runs out and the board goes back to the open options.
            World.Wait(4.5f);
            // 4.5 s is past the 3 s countdown, which ends at 0.
            Assert.Equal("0", _completed.timer.text);
            Assert.Equal(AirportExpansionVotingUI.VotingUIState.InProgress, _board.State);
            // The three Active options return; the Disabled TerminalBuilding02 and the Completed
            // WaitingArea get no card.
            Assert.Equal(new[] { "EmergencyBuilding01", "EntranceLobby", "Hangar01" }, CardNames);

            // Options that do not match the board's are ignored.
            roommate.Publish("Workshop", new UpdateContributionDataMessage { airportExpansionVotingOptions = options.Reverse().ToArray() });
            World.Wait(0.2f);
            // The reversed list puts the Completed WaitingArea first, yet the board stays
            // InProgress, so the message was not applied.
            Assert.Equal(AirportExpansionVotingUI.VotingUIState.InProgress, _board.State);
        }
    }
}

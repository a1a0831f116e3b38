/*
 * Checks that TimelineViewModel talks through the shared default Messenger, using its project as
 * the token. It sends track selections, two-up mode changes and seeks. It takes in position
 * updates without sending them back.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using TimelineControl;
using TimelineControl.Messages;
using WELSATROModel;
using Xunit;

namespace TimelinePlayer.Tests
{
    public class TimelineViewModelTests
    {
        private readonly PDNProject project = new PDNProject();
        private readonly TimelineViewModel timeline;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own project and view
        /// model.
        /// </summary>
        public TimelineViewModelTests()
        {
            timeline = new TimelineViewModel(project);
        }

        /// <summary>
        /// Registers the list as recipient with this test's project as token, so only messages sent
        /// with that token are collected.
        /// </summary>
        private List<T> Receive<T>()
        {
            List<T> received = new List<T>();
            Messenger.Default.Register<T>(received, project, received.Add);
            return received;
        }

        [Fact]
        public void SendsTrackSelectionsWithItselfAsSender()
        {
            List<TrackSelectMessage> received = Receive<TrackSelectMessage>();
            List<TrackSelectMessage> otherToken = new List<TrackSelectMessage>();
            // A second recipient under a different project token must get nothing, which shows
            // that messages are scoped by token.
            Messenger.Default.Register<TrackSelectMessage>(otherToken, new PDNProject(), otherToken.Add);

            timeline.SelectTrack(1, 2);

            TrackSelectMessage msg = Assert.Single(received);
            Assert.Same(timeline, msg.LocalSender);
            Assert.Equal(1, msg.Display);
            Assert.Equal(2, msg.TrackSelected);
            Assert.Empty(otherToken);
        }

        [Fact]
        public void SendsTwoUpModeChanges()
        {
            List<TwoUpModeChangingMessage> received = Receive<TwoUpModeChangingMessage>();

            timeline.SetTwoUpMode(true);

            Assert.True(Assert.Single(received).IsTwoUpModeOn);
        }

        [Fact]
        public void SettingThePositionIsASeek()
        {
            List<TimelinePositionChanged> received = Receive<TimelinePositionChanged>();

            // Setting Position sends one position message whose sender is the view model itself.
            timeline.Position = 1500000000;

            TimelinePositionChanged msg = Assert.Single(received);
            Assert.Same(timeline, msg.PositionInfo.Sender);
            Assert.Equal(1500000000UL, msg.PositionInfo.Position);
        }

        [Fact]
        public void ShowsThePlayersPositionWithoutSendingItBack()
        {
            List<TimelinePositionChanged> received = Receive<TimelinePositionChanged>();
            object player = new object();

            // Acts as a player reporting a position. The view model shows 700, and the only
            // message collected is the player's own, so nothing is echoed back.
            Messenger.Default.Send(new TimelinePositionChanged(new TimelinePositionInfo(player, 700)), project);

            Assert.Equal(700UL, timeline.Position);
            Assert.Same(player, Assert.Single(received).PositionInfo.Sender);
        }
    }
}

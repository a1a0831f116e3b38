using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using TimelineControl.Messages;
using WELSATROModel.Interfaces;

namespace TimelineControl
{
    /**
     * The timeline's view model. It sends track selections, two-up mode changes and seeks to the
     * player, with the project as token, and shows the position the player reports.
     */
    public class TimelineViewModel : ViewModelBase
    {
        private readonly IPDNProject m_project;
        private ulong position;

        public TimelineViewModel(IPDNProject project)
        {
            m_project = project;
            Messenger.Default.Register<TimelinePositionChanged>(this, project, HandlePositionChangedMessage);
        }

        // The playhead in nanoseconds. Setting it is a seek.
        public ulong Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                RaisePropertyChanged("Position");
                Messenger.Default.Send(new TimelinePositionChanged(new TimelinePositionInfo(this, value)), m_project);
            }
        }

        public void SelectTrack(int display, long track)
        {
            Messenger.Default.Send(new TrackSelectMessage(display, track, this), m_project);
        }

        public void SetTwoUpMode(bool isTwoUpModeOn)
        {
            Messenger.Default.Send(new TwoUpModeChangingMessage(isTwoUpModeOn), m_project);
        }

        // A position from another sender is shown, not sent back.
        private void HandlePositionChangedMessage(TimelinePositionChanged msg)
        {
            if (msg.PositionInfo.Sender != this)
            {
                position = msg.PositionInfo.Position;
                RaisePropertyChanged("Position");
            }
        }
    }
}

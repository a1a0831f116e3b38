/*
 * Defines the message types that the timeline and the player exchange through the MvvmLight
 * Messenger; each one only keeps the values given to its constructor. TimelineViewModel sends
 * TrackSelectMessage, TwoUpModeChangingMessage and TimelinePositionChanged with the project as
 * token, and listens for TimelinePositionChanged on that same token. It tells its own position
 * messages apart from others by the sender stored in TimelinePositionInfo. Positions are unsigned
 * nanoseconds, and tracks are media bin indexes carried as long.
 */
namespace TimelineControl.Messages
{
    /**
     * A track (media bin index) selected for a display: 0 is channel 1, 1 is channel 2.
     */
    public class TrackSelectMessage
    {
        /// <summary>
        /// MainWindow passes a picker's SelectedIndex as trackSelected; it matches the bin index
        /// because picker entries are added in bin order.
        /// </summary>
        public TrackSelectMessage(int display, long trackSelected, object sender)
        {
            Display = display;
            TrackSelected = trackSelected;
            // TimelineViewModel passes itself as the sender.
            LocalSender = sender;
        }

        public int Display { get; private set; }
        public long TrackSelected { get; private set; }
        public object LocalSender { get; private set; }
    }

    public class TrackSelectInfoMessage
    {
        public TrackSelectInfoMessage(int display, long trackSelected, object sender)
        {
            Display = display;
            TrackSelected = trackSelected;
            Sender = sender;
        }

        public int Display { get; private set; }
        public long TrackSelected { get; private set; }
        public object Sender { get; private set; }
    }

    /**
     * A playhead position in nanoseconds, and who set it.
     */
    public class TimelinePositionInfo
    {
        /// <summary>
        /// Position is in nanoseconds, the unit of the window's slider: 12.5 s is 12,500,000,000,
        /// and being a ulong it cannot be negative.
        /// </summary>
        public TimelinePositionInfo(object sender, ulong position)
        {
            Sender = sender;
            Position = position;
        }

        /// <summary>
        /// Receivers compare Sender by reference to drop positions they sent themselves, as
        /// TimelineViewModel does.
        /// </summary>
        public object Sender { get; private set; }
        public ulong Position { get; private set; }
    }

    public class TimelinePositionChanged
    {
        /// <summary>
        /// The same message type carries both seeks from the timeline and positions reported back
        /// to it.
        /// </summary>
        public TimelinePositionChanged(TimelinePositionInfo info)
        {
            PositionInfo = info;
        }

        public TimelinePositionInfo PositionInfo { get; private set; }
    }

    public class SyncStateChanged
    {
        public SyncStateChanged(bool isSyncing)
        {
            this.isSyncing = isSyncing;
        }

        public bool isSyncing { get; private set; }
    }

    public class TwoUpModeChangingMessage
    {
        public TwoUpModeChangingMessage(bool isTwoUpModeOn)
        {
            // Carries the state of the window's two-up checkbox, passed on by
            // TimelineViewModel.SetTwoUpMode.
            IsTwoUpModeOn = isTwoUpModeOn;
        }

        public bool IsTwoUpModeOn { get; private set; }
    }

    public class BinOrderingStateMessage
    {
        public BinOrderingStateMessage(bool ordering)
        {
            Ordering = ordering;
        }

        public bool Ordering { get; private set; }
    }

    public class BinOrderingMoveOperationMessage
    {
        public BinOrderingMoveOperationMessage(bool ordering)
        {
            Ordering = ordering;
        }

        public bool Ordering { get; private set; }
    }

    public class ConsolidatingTracksMessage
    {
        public ConsolidatingTracksMessage(bool consolidating)
        {
            Consolidating = consolidating;
        }

        public bool Consolidating { get; private set; }
    }

    public class ClipMoveMessage
    {
        public enum MoveTypes
        {
            MOVE_TYPE_BEGIN,
            MOVE_TYPE_END
        }

        public ClipMoveMessage(MoveTypes moveType)
        {
            // MOVE_TYPE_BEGIN or MOVE_TYPE_END, kept as given.
            MoveType = moveType;
        }

        public MoveTypes MoveType { get; private set; }
    }

    /**
     * Brackets a timeline update: one message with IsStart, then one with IsDone.
     */
    public class TimelineUpdate
    {
        public TimelineUpdate(bool isStart, bool isDone)
        {
            IsStart = isStart;
            IsDone = isDone;
        }

        public bool IsStart { get; private set; }
        public bool IsDone { get; private set; }
    }

    public class RequestSelectedBinMessage
    {
        public RequestSelectedBinMessage(bool request)
        {
        }
    }

    public class MediaPrepCompletedMessage
    {
    }
}

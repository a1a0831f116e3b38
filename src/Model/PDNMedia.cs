/*
 * Models one media placed on the timeline: it starts at TimelinePosition and ends ClipDuration
 * later, both as CMTime, and its source files are reached through its video and audio sub-tracks.
 * Only Status and TimelinePosition raise PropertyChanged; the other setters notify no one.
 * MediaBin is filled in by the owning PDNMediaBin when the media is added to its MediaSet.
 */
using System.Collections.Generic;
using System.Linq;
using CMTimeManaged;
using GalaSoft.MvvmLight;
using WELSATROModel.Interfaces;

namespace WELSATROModel
{
    /**
     * A media: the span of its source from In for ClipDuration, placed on the timeline at its
     * TimelinePosition.
     */
    public class PDNMedia : ObservableObject, IPDNMedia
    {
        private WELSATROMediaPreparationStatus status;
        /// <summary>
        /// The position starts at 0, so a new media sits at the timeline start until moved.
        /// </summary>
        private CMTime timelinePosition = new CMTime(0, 1);

        public PDNMedia()
        {
            // In and ClipDuration start at 0 rather than null, so EndUsingClipGroup can be
            // computed right after construction.
            In = new CMTime(0, 1);
            ClipDuration = new CMTime(0, 1);
            VideoSubTracks = new List<IPDNSubTrack>();
            AudioSubTracks = new List<IPDNSubTrack>();
        }

        public IPDNMediaBin MediaBin { get; internal set; }

        public string Name { get; set; }

        public bool IsVideoPlayable { get; set; }

        public CMTime In { get; set; }

        public CMTime ClipDuration { get; set; }

        public IList<IPDNSubTrack> VideoSubTracks { get; private set; }

        public IList<IPDNSubTrack> AudioSubTracks { get; private set; }

        public WELSATROMediaPreparationStatus Status
        {
            get { return status; }
            // ObservableObject.Set stores the value and raises PropertyChanged only when the value
            // differs from the old one.
            set { Set(ref status, value); }
        }

        public CMTime TimelinePosition
        {
            get { return timelinePosition; }
            set { Set(ref timelinePosition, value); }
        }

        public CMTime StartUsingClipGroup
        {
            get { return TimelinePosition; }
        }

        public CMTime EndUsingClipGroup
        {
            // A media at 2 s with a duration of 12.5 s ends at 14.5 s.
            get { return TimelinePosition + ClipDuration; }
        }

        public double StartSecondsUsingClipGroup
        {
            // Goes through the decimal conversion of CMTime first, so 1001/30000 gives about
            // 0.0334.
            get { return (double)(decimal)TimelinePosition; }
        }

        // The path of the first sub-clip, video before audio; null without any sub-clip.
        public string FirstMediaPath
        {
            get
            {
                // Video sub-tracks are searched before audio ones, and sub-tracks without
                // sub-clips are skipped.
                IPDNSubTrack track = VideoSubTracks.Concat(AudioSubTracks).FirstOrDefault(subTrack => subTrack.SubClips.Count > 0);
                return track == null ? null : track.SubClips[0].Path;
            }
        }
    }
}

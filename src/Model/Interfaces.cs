using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using CMTimeManaged;

namespace WELSATROModel.Interfaces
{
    public enum WELSATROMediaPreparationStatus
    {
        MEDIA_PATH_NOT_READY,
        ASSET_PROCESSING_NOT_READY,
        ASSET_PROCESSING_COMPLETE,
        AUDIO_SILENT
    }

    public enum WELSATROMediaType
    {
        AUDIO,
        VIDEO
    }

    /**
     * A project: its media bins, each played on its own audio layer. Start, End and Duration span
     * the media of all bins.
     */
    public interface IPDNProject : INotifyPropertyChanged, INotifyCollectionChanged
    {
        ObservableCollection<IPDNMediaBin> MediaBins { get; }
        WELSATROMediaPreparationStatus Status { get; }
        CMTime Start { get; }
        CMTime End { get; }
        CMTime Duration { get; }
        CMTime FramePeriod { get; }
        int TotalClips();
    }

    /**
     * A media bin: one track of media. Its extents are null while it holds no media.
     */
    public interface IPDNMediaBin : INotifyPropertyChanged, INotifyCollectionChanged
    {
        IPDNProject Project { get; }
        ObservableCollection<IPDNMedia> MediaSet { get; }
        WELSATROMediaType MediaType { get; }
        Size? ImageSize { get; }
        double Gain_dB { get; }
        bool IsMute { get; }
        CMTime StartUsingClipGroups { get; }
        CMTime EndUsingClipGroups { get; }
        CMTime DurationUsingClipGroups { get; }
    }

    /**
     * A media: a span of its source, from In for ClipDuration, placed at its TimelinePosition.
     */
    public interface IPDNMedia : INotifyPropertyChanged
    {
        IPDNMediaBin MediaBin { get; }
        string Name { get; }
        WELSATROMediaPreparationStatus Status { get; }
        bool IsVideoPlayable { get; }
        CMTime In { get; }
        CMTime ClipDuration { get; }
        CMTime TimelinePosition { get; }
        CMTime StartUsingClipGroup { get; }
        CMTime EndUsingClipGroup { get; }
        double StartSecondsUsingClipGroup { get; }
        string FirstMediaPath { get; }
        IList<IPDNSubTrack> VideoSubTracks { get; }
        IList<IPDNSubTrack> AudioSubTracks { get; }
    }

    /**
     * A sub-track: the sub-clips of a media's source, back to back.
     */
    public interface IPDNSubTrack
    {
        ReadOnlyCollection<IPDNSubClip> SubClips { get; }
    }

    public interface IPDNSubClip
    {
        string Path { get; }
        string ProxyPath { get; }
        CMTime Duration { get; }
        int Index { get; }
    }
}

/*
 * Models a whole project: its media bins, its frame period and the span on the timeline of the
 * media in every bin. Start and End take the earliest start and the latest end over the bins
 * through PDNMediaBin.Extent, which skips bins that are empty. Adding a bin sets its Project to
 * this project, and every change to the bin list is raised again with the project as sender.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CMTimeManaged;
using GalaSoft.MvvmLight;
using WELSATROModel.Interfaces;

namespace WELSATROModel
{
    /**
     * A project: its media bins, and the span of all their media.
     */
    public class PDNProject : ObservableObject, IPDNProject
    {
        private WELSATROMediaPreparationStatus status;

        public PDNProject()
        {
            MediaBins = new ObservableCollection<IPDNMediaBin>();
            MediaBins.CollectionChanged += OnMediaBinsChanged;
            // 1001/30000 s is about 0.0334 s a frame, close to 29.97 frames a second.
            FramePeriod = new CMTime(1001, 30000);
        }

        // Raised with the project itself as sender when a bin is added or removed.
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public ObservableCollection<IPDNMediaBin> MediaBins { get; private set; }

        public CMTime FramePeriod { get; set; }

        public WELSATROMediaPreparationStatus Status
        {
            get { return status; }
            set { Set(ref status, value); }
        }

        // Start, End and Duration are 0 when no bin holds media, never null.
        public CMTime Start
        {
            // Empty bins give a null start and are skipped: bins starting at 2 s and at 0 give 0.
            get { return PDNMediaBin.Extent(MediaBins.Select(bin => bin.StartUsingClipGroups), -1) ?? new CMTime(0, 1); }
        }

        public CMTime End
        {
            // Bins ending at 14.5 s and 3 s give 14.5 s.
            get { return PDNMediaBin.Extent(MediaBins.Select(bin => bin.EndUsingClipGroups), 1) ?? new CMTime(0, 1); }
        }

        public CMTime Duration
        {
            // With Start 0 and End 14.5 s the duration is 14.5 s; with no media it is 0 - 0.
            get { return End - Start; }
        }

        public int TotalClips()
        {
            // Counts media over all bins: bins holding 2 and 1 media give 3.
            return MediaBins.Sum(bin => bin.MediaSet.Count);
        }

        private void OnMediaBinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Each new item is cast to PDNMediaBin, so adding a bin of any other IPDNMediaBin
                // type throws InvalidCastException here.
                foreach (PDNMediaBin bin in e.NewItems)
                {
                    bin.Project = this;
                }
            }
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
    }
}

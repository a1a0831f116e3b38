using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using CMTimeManaged;
using GalaSoft.MvvmLight;
using WELSATROModel.Interfaces;

namespace WELSATROModel
{
    /**
     * A media bin: one track of media, and the span of its media on the timeline.
     */
    public class PDNMediaBin : ObservableObject, IPDNMediaBin
    {
        private double gain_dB;
        private bool isMute;

        public PDNMediaBin(WELSATROMediaType mediaType)
        {
            MediaType = mediaType;
            MediaSet = new ObservableCollection<IPDNMedia>();
            MediaSet.CollectionChanged += OnMediaSetChanged;
        }

        // Raised with the bin itself as sender when a media is added or removed.
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IPDNProject Project { get; internal set; }

        public ObservableCollection<IPDNMedia> MediaSet { get; private set; }

        public WELSATROMediaType MediaType { get; private set; }

        // Null unless the image size is known.
        public Size? ImageSize { get; set; }

        public double Gain_dB
        {
            get { return gain_dB; }
            set { Set(ref gain_dB, value); }
        }

        public bool IsMute
        {
            get { return isMute; }
            set { Set(ref isMute, value); }
        }

        // The extents are null for an empty bin.
        public CMTime StartUsingClipGroups
        {
            get { return Extent(MediaSet.Select(media => media.StartUsingClipGroup), -1); }
        }

        public CMTime EndUsingClipGroups
        {
            get { return Extent(MediaSet.Select(media => media.EndUsingClipGroup), 1); }
        }

        public CMTime DurationUsingClipGroups
        {
            get { return MediaSet.Count == 0 ? null : EndUsingClipGroups - StartUsingClipGroups; }
        }

        // The earliest (sign -1) or the latest (sign 1) of the times that are not null; null when
        // there is none.
        internal static CMTime Extent(IEnumerable<CMTime> times, int sign)
        {
            CMTime extent = null;
            foreach (CMTime time in times)
            {
                if (time != null && (extent == null || Math.Sign((decimal)time - (decimal)extent) == sign))
                {
                    extent = time;
                }
            }
            return extent;
        }

        private void OnMediaSetChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PDNMedia media in e.NewItems)
                {
                    media.MediaBin = this;
                }
            }
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
    }
}

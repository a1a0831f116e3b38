/*
 * Checks the model's timing and change notification. The helpers build media in whole seconds and
 * bins holding that media. The tests check that media, bin and project extents follow the clips as
 * they are added or removed. A bin with no media reports null extents, while a project reports
 * zero. Collection events come from the collection's owner and set back-links on the added items.
 * Property events name the changed property.
 */
using System.Collections.Generic;
using CMTimeManaged;
using WELSATROModel;
using WELSATROModel.Interfaces;
using Xunit;

namespace TimelinePlayer.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Uses timescale 1000, so 3 seconds becomes 3000/1000.
        /// </summary>
        private static CMTime Seconds(int seconds)
        {
            return new CMTime(seconds * 1000, 1000);
        }

        /// <summary>
        /// The media covers start to start + length; Media(1, 3) spans 1 to 4 seconds.
        /// </summary>
        private static PDNMedia Media(int start, int length)
        {
            PDNMedia media = new PDNMedia();
            media.TimelinePosition = Seconds(start);
            media.ClipDuration = Seconds(length);
            return media;
        }

        /// <summary>
        /// Adds each item through MediaSet, so every add goes through the bin's own collection.
        /// </summary>
        private static PDNMediaBin Bin(params PDNMedia[] mediaSet)
        {
            PDNMediaBin bin = new PDNMediaBin(WELSATROMediaType.VIDEO);
            foreach (PDNMedia media in mediaSet)
            {
                bin.MediaSet.Add(media);
            }
            return bin;
        }

        [Fact]
        public void MediaSpansItsClipFromItsTimelinePosition()
        {
            PDNMedia media = Media(2, 3);
            // Moves the media to 3/2, which is 1.5 s on a timescale other than the clip's 1000, so
            // the end 1.5 + 3 = 4.5 is summed across timescales.
            media.TimelinePosition = new CMTime(3, 2);
            media.AudioSubTracks.Add(new PDNSubTrack(new PDNSubClip("audio.wav", Seconds(3))));
            // FirstMediaPath is expected to be "a.mp4", the first video subclip, even though an
            // audio track was added first. The second subclip has Index 1.
            media.VideoSubTracks.Add(new PDNSubTrack(new PDNSubClip("a.mp4", Seconds(1)), new PDNSubClip("b.mp4", Seconds(2))));

            Assert.Equal(1.5m, (decimal)media.StartUsingClipGroup);
            Assert.Equal(1.5, media.StartSecondsUsingClipGroup);
            Assert.Equal(4.5m, (decimal)media.EndUsingClipGroup);
            Assert.Equal("a.mp4", media.FirstMediaPath);
            Assert.Equal(1, media.VideoSubTracks[0].SubClips[1].Index);
            Assert.Null(new PDNMedia().FirstMediaPath);
        }

        [Fact]
        public void BinExtentsSpanItsMediaAndAreNullWhenEmpty()
        {
            // A bin with no media gives null for start, end and duration.
            PDNMediaBin bin = Bin();
            Assert.Null(bin.StartUsingClipGroups);
            Assert.Null(bin.EndUsingClipGroups);
            Assert.Null(bin.DurationUsingClipGroups);

            // The media span 5–7 and 1–4, so the extents are min 1, max 7 and duration 6, whatever
            // order the media are added in.
            PDNMedia early = Media(1, 3);
            bin.MediaSet.Add(Media(5, 2));
            bin.MediaSet.Add(early);
            Assert.Equal(1m, (decimal)bin.StartUsingClipGroups);
            Assert.Equal(7m, (decimal)bin.EndUsingClipGroups);
            Assert.Equal(6m, (decimal)bin.DurationUsingClipGroups);

            // After the removal only 5–7 is left, so start and duration are worked out again as 5
            // and 2.
            bin.MediaSet.Remove(early);
            Assert.Equal(5m, (decimal)bin.StartUsingClipGroups);
            Assert.Equal(2m, (decimal)bin.DurationUsingClipGroups);
        }

        [Fact]
        public void ProjectExtentsSpanAllBinsAndAreZeroWithoutMedia()
        {
            PDNProject project = new PDNProject();
            // A project whose only bin is empty reports 0, not null.
            project.MediaBins.Add(Bin());
            Assert.Equal(0m, (decimal)project.Start);
            Assert.Equal(0m, (decimal)project.End);
            Assert.Equal(0m, (decimal)project.Duration);
            Assert.Equal(0, project.TotalClips());

            project.MediaBins.Add(Bin(Media(2, 3)));
            Assert.Equal(2m, (decimal)project.Start);
            Assert.Equal(5m, (decimal)project.End);

            // The bins span 2–5, 1–2 and 4–8, giving start 1, end 8 and duration 7. TotalClips
            // counts the media across all bins: 3.
            project.MediaBins.Add(Bin(Media(1, 1), Media(4, 4)));
            Assert.Equal(1m, (decimal)project.Start);
            Assert.Equal(8m, (decimal)project.End);
            Assert.Equal(7m, (decimal)project.Duration);
            Assert.Equal(3, project.TotalClips());
        }

        [Fact]
        public void CollectionChangesComeFromTheOwnerAndLinkTheItems()
        {
            PDNProject project = new PDNProject();
            PDNMediaBin bin = Bin();
            PDNMedia media = Media(0, 1);
            List<object> senders = new List<object>();
            project.CollectionChanged += (sender, e) => senders.Add(sender);
            bin.CollectionChanged += (sender, e) => senders.Add(sender);

            project.MediaBins.Add(bin);
            bin.MediaSet.Add(media);
            bin.MediaSet.Remove(media);

            // The project raises one event for adding the bin and the bin raises two for the add
            // and the remove. The media changes inside the bin do not reach the project's handler.
            // The media's bin link is still set after the removal.
            Assert.Equal(new object[] { project, bin, bin }, senders);
            Assert.Same(project, bin.Project);
            Assert.Same(bin, media.MediaBin);
        }

        [Fact]
        public void PropertyChangesNameTheProperty()
        {
            PDNProject project = new PDNProject();
            PDNMediaBin bin = Bin();
            PDNMedia media = Media(0, 1);
            List<string> names = new List<string>();
            project.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            bin.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            media.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

            project.Status = WELSATROMediaPreparationStatus.ASSET_PROCESSING_COMPLETE;
            bin.Gain_dB = -6;
            bin.IsMute = true;
            media.Status = WELSATROMediaPreparationStatus.ASSET_PROCESSING_COMPLETE;
            media.TimelinePosition = Seconds(2);

            // Names come in assignment order; "Status" appears twice, once from the project and
            // once from the media.
            Assert.Equal(new[] { "Status", "Gain_dB", "IsMute", "Status", "TimelinePosition" }, names);
        }
    }
}

/*
 * Parses the command line as pairs of a media file and its length in seconds, builds one
 * PDNProject with one media bin per pair, and opens the main window on it. Main checks every pair
 * before anything is shown, and CreateBin turns one pair into a bin holding a single media at
 * timeline 0 whose sub-clips cover the whole file. The timeline view model and the player view
 * model are both built on that same project, and the window gets both.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using CMTimeManaged;
using GESTimeLinePlayer.ViewModel;
using TimelineControl;
using WELSATROModel;
using WELSATROModel.Interfaces;

namespace GESTimeLinePlayer
{
    /**
     * The start: builds a project from the arguments, one bin a file, and shows the player.
     */
    public class App : Application
    {
        private const string Usage = "Usage: TimelinePlayer.exe FILE SECONDS [FILE SECONDS ...]\n"
            + "Each file makes one media bin; .wav and .mp3 files make audio bins, other files video bins.";

        [STAThread]
        public static void Main(string[] args)
        {
            PDNProject project = new PDNProject();
            // Arguments are read two at a time: "a.mp4 12.5 b.wav 3" gives a video bin of 12.5 s
            // and an audio bin of 3 s, in that order.
            for (int i = 0; i < args.Length; i += 2)
            {
                decimal seconds;
                // An odd argument count, an unparsable length or a length of zero or less shows
                // the usage text and exits before any window is opened.
                if (i + 1 >= args.Length
                    || !decimal.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)
                    || seconds <= 0)
                {
                    MessageBox.Show(Usage, "TimelinePlayer");
                    return;
                }
                // Seconds become microseconds over a timescale of 1,000,000: 12.5 gives
                // CMTime(12500000, 1000000). The cast drops anything finer than a microsecond and
                // throws OverflowException past the range of long.
                project.MediaBins.Add(CreateBin(Path.GetFullPath(args[i]), new CMTime((long)(seconds * 1000000), 1000000)));
            }

            TimelineViewModel timeline = new TimelineViewModel(project);
            TimelinePlayerViewModel player = new TimelinePlayerViewModel(project, Path.GetTempPath());
            new App().Run(new MainWindow(player, timeline, project));
        }

        // One bin holding one media at 0 on the timeline, with one sub-clip: the whole file.
        private static PDNMediaBin CreateBin(string file, CMTime length)
        {
            // Lower-casing makes ".MP3" and ".Wav" count as audio too.
            string extension = Path.GetExtension(file).ToLowerInvariant();
            bool isAudio = extension == ".wav" || extension == ".mp3";

            PDNMedia media = new PDNMedia();
            media.Name = Path.GetFileName(file);
            media.ClipDuration = length;
            media.IsVideoPlayable = !isAudio;
            media.Status = WELSATROMediaPreparationStatus.ASSET_PROCESSING_COMPLETE;
            // Audio media get only an audio sub-track; video media get a video and an audio
            // sub-track, both on the same file.
            if (!isAudio)
            {
                media.VideoSubTracks.Add(new PDNSubTrack(new PDNSubClip(file, length)));
            }
            media.AudioSubTracks.Add(new PDNSubTrack(new PDNSubClip(file, length)));

            PDNMediaBin bin = new PDNMediaBin(isAudio ? WELSATROMediaType.AUDIO : WELSATROMediaType.VIDEO);
            bin.MediaSet.Add(media);
            return bin;
        }
    }
}

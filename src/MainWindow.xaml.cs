/*
 * Hosts the player's window: the constructor makes the player the window's data context and the
 * timeline view model the position panel's, and fills two bin pickers with one entry per bin of
 * the project. Transport buttons call the player directly, while bin choices and two-up mode go
 * through calls on the timeline view model, which sends them on as messages. Once the window has
 * loaded, the player is told the UI is connected and bin 0 is selected for channel 1; closing the
 * window disposes the player.
 */
using System.Windows;
using System.Windows.Controls;
using GESTimeLinePlayer.ViewModel;
using TimelineControl;
using WELSATROModel.Interfaces;

namespace GESTimeLinePlayer
{
    /**
     * The player's window. Its buttons call the player; the playhead, the bin pickers and two-up
     * mode go through the timeline view model, as the timeline's own controls would.
     */
    public partial class MainWindow : Window
    {
        private readonly TimelinePlayerViewModel player;
        private readonly TimelineViewModel timeline;

        public MainWindow(TimelinePlayerViewModel player, TimelineViewModel timeline, IPDNProject project)
        {
            InitializeComponent();
            this.player = player;
            this.timeline = timeline;
            DataContext = player;
            // The position panel binds to TimelineViewModel.Position, so its slider works in
            // nanoseconds.
            positionPanel.DataContext = timeline;
            // The maximum is the project end in nanoseconds, read once here: an end of 12.5 s
            // gives 12,500,000,000. Bins added later do not change it.
            positionSlider.Maximum = (double)(project.End * 1000000000m);
            // Picker entry i stands for bin i, so a picker's SelectedIndex is the track index
            // passed to SelectTrack.
            for (int i = 0; i < project.MediaBins.Count; i++)
            {
                bin1Picker.Items.Add("Bin " + i);
                bin2Picker.Items.Add("Bin " + i);
            }

            Loaded += delegate
            {
                // The player hears that the UI is connected first; only then is bin 0 sent as the
                // track for display 0, which happens even when the project has no bins.
                player.signalUIConnected();
                timeline.SelectTrack(0, 0);
            };
            Closed += delegate { player.Dispose(); };
        }

        private void PlayPause_Click(object sender, RoutedEventArgs e)
        {
            player.playPause();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            player.stop();
        }

        private void PreviousFrame_Click(object sender, RoutedEventArgs e)
        {
            player.seekPreviousFrame();
        }

        private void NextFrame_Click(object sender, RoutedEventArgs e)
        {
            player.seekNextFrame();
        }

        private void SeekEnd_Click(object sender, RoutedEventArgs e)
        {
            player.seekEnd();
        }

        private void Slower_Click(object sender, RoutedEventArgs e)
        {
            player.playSlower();
        }

        private void Faster_Click(object sender, RoutedEventArgs e)
        {
            player.playFaster();
        }

        private void Bin1Picker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            timeline.SelectTrack(0, bin1Picker.SelectedIndex);
        }

        private void Bin2Picker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            timeline.SelectTrack(1, bin2Picker.SelectedIndex);
        }

        private void TwoUp_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so an indeterminate (null) checkbox counts as off.
            timeline.SetTwoUpMode(twoUpCheckBox.IsChecked == true);
        }
    }
}

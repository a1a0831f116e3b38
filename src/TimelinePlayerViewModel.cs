/*
 * Keeps a TwoUpPlayer in step with a project's media bins. It builds one audio layer per bin and
 * fills video channel 1, plus channel 2 in two-up mode, from the selected bins. Project, bin and
 * media change events, and MVVM Light messages sent with the project as token, either mark the
 * audio side (playerIsValid) or the video side (_videoPlayerIsValid) as stale or rebuild at once
 * through ResetPlayer and VResetPlayer. Nothing is built until signalUIConnected sets
 * isOutputConnected. When ResetPlayer runs before VResetPlayer, the video rebuild restarts at
 * position zero. Positions are nanoseconds; seek and play rebuild any stale side before acting,
 * and a 100 ms timer started by play broadcasts the playhead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Collections.Specialized;
using TimeLinePlayerViewModelBaseClass;
using WELSATROModel.Interfaces;
using System.Threading;
using System.Windows.Threading;
using System.Reflection;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using TimelineControl.Messages;
using GESTwoUpHost;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Media;

namespace GESTimeLinePlayer.ViewModel
{
    /**
     * This class provides the player functionality for the timeline editing window (channel 2)
     * and the program preview monitor (channel 1).
     *
     * Each media bin gets its own audio layer in the player, while the video channels are rebuilt from the
     * currently selected media bins.  In two-up mode two media bins are displayed side by side.
     */
    public class TimelinePlayerViewModel : TimeLinePlayerBase, IDisposable
    {
        #region Construction and Initialization

        /// <summary>
        /// Player positions and durations are nanoseconds, and project times in seconds are
        /// multiplied by this value, so 2.5 s becomes 2,500,000,000.
        /// </summary>
        private static readonly decimal NanoSecondsPerSecond = new decimal(1000000000);

        /// <summary>
        /// Hooks every existing bin, every media object and the project to change handlers, and
        /// registers for messages with the project as token, so messages tagged with another
        /// project do not reach this instance. The ResetPlayer call below returns at once because
        /// isOutputConnected is still false; the first real build happens in signalUIConnected.
        /// tempFolder is joined to the file name without a separator, so it has to end with one.
        /// </summary>
        public TimelinePlayerViewModel(IPDNProject project, string tempFolder)
        {
            // The static counter and a random number give each instance its own copy of the
            // padding clip, for example slug3_1234.mp4 for the third instance.
            SlugCounter++;
            logString("Timeline player instantiations\n");
            drasticChangeCounter = 0;
            isOutputConnected = false;
            PlayerStateString = PlayingString;
            enabled = true;
            currentPlaySpeed = 1.0;
            speedTable = new PlaySpeedTable();
            m_project = project;
            resetWasCalled = false;
            firstPlay = true;
            lastPositionSent = 1;
            playerIsValid = false;
            m_layerMap = new Dictionary<IPDNMediaBin, int>();
            m_mediaMap = new Dictionary<IPDNMedia, int[]>();
            InTwoUpMode = false;
            // Sentinel values, so that a first track-select message with ordinary track and
            // display numbers counts as a change.
            lastTrackSelected = Int64.MaxValue;
            lastDisplaySelected = Int32.MaxValue;
            _videoPlayerIsValid = false;

            positionMutex = new Mutex();

            isSyncing = false;

            _playerHost = new TwoUpPlayer();
            Random rnd = new Random();
            slugFilename = tempFolder + "slug" + SlugCounter + "_" + rnd.Next(0, 30000)+".mp4";
            string attemptedLocation = Assembly.GetExecutingAssembly().Location;
            string attemptedPath = Path.GetDirectoryName(attemptedLocation);
            string slugFileInRunDir = attemptedPath + "\\ShortClip2.mp4";
            WELSATROCommon.PLogUtil.PDatedLogMs("Copying video padding file from " + slugFileInRunDir + " to " + slugFilename);
            doNotDeleteSlug = false;
            // If the copy fails, the padding clip in the run directory is used directly, and
            // doNotDeleteSlug stops Dispose from deleting that shared file.
            try
            {
                File.Copy(slugFileInRunDir, slugFilename);
            }
            catch (Exception e)
            {
                WELSATROCommon.PLogUtil.PDatedLogMs("Copy failed:" + e.Message);
                slugFilename = slugFileInRunDir;
                doNotDeleteSlug = true;
            }

            foreach (IPDNMediaBin bin in project.MediaBins)
            {
                bin.CollectionChanged += new NotifyCollectionChangedEventHandler(OnBinCollectionChanged);
                bin.PropertyChanged += new PropertyChangedEventHandler(OnBinPropertyChanged);

                foreach (IPDNMedia media in bin.MediaSet)
                {
                    media.PropertyChanged += new PropertyChangedEventHandler(OnMediaObjectPropertyChanged);
                }
            }
            m_project.CollectionChanged += new NotifyCollectionChangedEventHandler(OnProjectCollectionChanged);
            m_project.PropertyChanged += new PropertyChangedEventHandler(OnProjectPropertyChanged);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TrackSelectMessage>(
                this,
                project,
                HandleTrackSelectMessage);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TrackSelectInfoMessage>(
                this,
                project,
                HandleTrackSelectInfoMessage);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TimelinePositionChanged>(
                this,
                project,
                HandlePositionChangedMessage);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<SyncStateChanged>(
                this,
                project,
                HandleSyncState);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TwoUpModeChangingMessage>(
                this,
                project,
                HandleTwoUpMode);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<BinOrderingStateMessage>(
                this,
                project,
                HandleBinOrdering);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ConsolidatingTracksMessage>(
                this,
                project,
                HandleTrackConsolidation);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ClipMoveMessage>(
                this,
                project,
                HandleClipMove);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<BinOrderingMoveOperationMessage>(
                this,
                project,
                HandleOrderingMove);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TimelineUpdate>(
                this,
                project,
                HandlerTimelineUpdate);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MediaPrepCompletedMessage>(
                this,
                project,
                HandlerMediaPrepComplete);

            ResetPlayer();
            _playerHost.Pause();

            // The timer is only created here. play and frame stepping start it, and it fires every
            // 100 ms on the dispatcher of the thread that created it.
            timelinePositionUpdateTimer = new DispatcherTimer();
            timelinePositionUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timelinePositionUpdateTimer.Tick += new EventHandler(timelinePositionUpdateTimer_Tick);
            lastPositionSent = 0;
        }

        private void RequestTimelineSelection()
        {
            // The request goes out with the project as token, so only listeners registered for
            // this project receive it.
            RequestSelectedBinMessage msg = new RequestSelectedBinMessage(true);
            Messenger.Default.Send(msg, m_project);
        }
        #endregion Construction and Initialization

        #region Message Handlers
        private void HandleSyncState(SyncStateChanged msg)
        {
            // Every sync message invalidates both halves of the player, stops position updates and
            // puts the host into its ready state, whether or not the sync state changes.
            playerIsValid = false;
            _videoPlayerIsValid = false;
            timelinePositionUpdateTimer.Stop();
            _playerHost.Ready();
            if (this.isSyncing != msg.isSyncing)
            {
                this.isSyncing = msg.isSyncing;
                // Only a change from syncing to not syncing rebuilds audio and video and plays the
                // notification sound. A message that repeats the current state leaves the player
                // invalid until the next play or seek rebuilds it.
                if (!isSyncing)
                {
                    isSyncing = false;

                    _playerIsValid = false;
                    //Lots going on and we don't know how long the player will be invalidated, so just
                    //re-validate it now.
                    ResetPlayer();
                    VResetPlayer();

                    PlaySound("PE3W.Resources.notify.wav");
                }
            }
        }

        /// <summary>
        /// This is a helper method to play a sound from an embedded resource without blocking the caller.
        /// </summary>
        /// <param name="soundResourcePathString">The manifest resource name of the sound</param>
        public static void PlaySound(object soundResourcePathString)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has exactly this name, so
            // the argument must match the embedded resource name including its namespace prefix.
            Stream myStream = myAssembly.GetManifestResourceStream((string)soundResourcePathString);
            System.Media.SoundPlayer player = new System.Media.SoundPlayer(myStream);
            player.Play();
        }

        private void HandlerMediaPrepComplete(MediaPrepCompletedMessage msg)
        {
            // Media preparation has finished, so both sides are rebuilt. AddMediaToPlayer skips
            // media that are not ready, so a rebuild now picks up the newly prepared files.
            _videoPlayerIsValid = false;
            ResetPlayer();
            VResetPlayer();
        }

        private void HandlerTimelineUpdate(TimelineUpdate msg)
        {
            // Start and done messages nest. For example, two starts followed by two dones rebuild
            // only after the second done. A done without a matching start drives the counter below
            // zero; it is clamped back to 0 and a rebuild follows.
            if (msg.IsStart)
            {
                drasticChangeCounter++;
                _playerIsValid = false;
                _videoPlayerIsValid = false;
            }
            else if (msg.IsDone)
            {
                drasticChangeCounter--;
                if (drasticChangeCounter <= 0)
                {
                    drasticChangeCounter = 0;
                    ResetPlayer();
                    VResetPlayer();
                }
            }
        }

        private void HandleOrderingMove(BinOrderingMoveOperationMessage msg)
        {
            // While a move is in progress both halves are only marked stale. When it ends, both
            // are rebuilt, with layers created in the new bin order.
            if (msg.Ordering)
            {
                _videoPlayerIsValid = false;
                _playerIsValid= false;
            }
            else
            {
                ResetPlayer();
                VResetPlayer();
            }
        }

        private void HandleBinOrdering(BinOrderingStateMessage msg)
        {
            // Same pattern as HandleOrderingMove: mark both sides stale while ordering is on, and
            // rebuild once it is off.
            if (msg.Ordering)
            {
                _videoPlayerIsValid = false;
                _playerIsValid = false;
            }
            else
            {
                ResetPlayer();
                VResetPlayer();
            }
        }

        private void HandleTrackConsolidation(ConsolidatingTracksMessage msg)
        {
            if (msg.Consolidating)
            {
                _videoPlayerIsValid = false;
                _playerIsValid = false;
            }
            else
            {
                // After consolidation the old selections may refer to bins that are gone, so the
                // first two bins are selected; when there are fewer bins, the missing selection
                // stays null.
                selectedBin1 = null;
                selectedBin2 = null;

                if (m_project.MediaBins.Count >= 1)
                {
                    selectedBin1 = m_project.MediaBins[0];
                }
                if (m_project.MediaBins.Count >= 2)
                {
                    selectedBin2 = m_project.MediaBins[1];
                }
                ResetPlayer();
                VResetPlayer();
            }
        }

        private void HandleTwoUpMode(TwoUpModeChangingMessage msg)
        {
            // The flag is set before the mode switch because the video rebuild reads InTwoUpMode
            // to decide whether channel 2 is filled.
            if (msg.IsTwoUpModeOn)
            {
                InTwoUpMode = true;
                engageTwoUpMode();
            }
            else
            {
                InTwoUpMode = false;
                engageOneUpMode();
            }
        }

        private void HandleClipMove(ClipMoveMessage msg)
        {
            logString("Clip moved\n");
            // Clip moves are ignored entirely during a sync.
            if (!isSyncing)
            {
                if (msg.MoveType == ClipMoveMessage.MoveTypes.MOVE_TYPE_BEGIN)
                {
                    _videoPlayerIsValid = false;
                    playerIsValid = false;
                }

                // At the end of a move the playhead is read before the rebuild, because the
                // rebuild moves the player. It is then restored with seek. If the player is
                // already valid again, nothing happens.
                if (msg.MoveType == ClipMoveMessage.MoveTypes.MOVE_TYPE_END)
                {
                    if (!playerIsValid)
                    {
                        ulong position = _playerHost.GetPosition();

                        ResetPlayer();
                        VResetPlayer();

                        seek(position);
                    }
                }
            }
        }

        /// <summary>
        /// The base class switches the layout first, then the video channels are rebuilt so that
        /// channel 2 is filled from selectedBin2 in two-up mode and left empty otherwise. The short
        /// sleeps bracket that rebuild.
        /// </summary>
        private void engageTwoUpMode()
        {
            logString("Entering two up mode\n");
            _videoPlayerIsValid = false;

            base.invokeTwoUpMode();
            Thread.Sleep(10);
            VResetPlayer();
            Thread.Sleep(10);
        }

        private void engageOneUpMode()
        {
            logString("Entering one up mode\n");
            _videoPlayerIsValid = false;

            base.invokeOneUpMode();
            Thread.Sleep(10);
            VResetPlayer();
            Thread.Sleep(10);
        }

        private void HandlePositionChangedMessage(TimelinePositionChanged msg)
        {
            // Position messages sent by this instance are ignored, and so are positions equal to
            // the last one it broadcast. This stops a broadcast from coming back as a seek.
            if (msg.PositionInfo.Sender != this)
            {
                if (msg.PositionInfo.Position != lastPositionSent)
                {
                    logString("Position changed\n");
                    this.Position = msg.PositionInfo.Position;
                }
            }
        }

        private void timelinePositionUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (!isSyncing)
            {
                ulong position = _playerHost.GetPosition();

                // While playing the state string becomes PausedString, otherwise PlayingString.
                // playPause reads this string to choose between play and pause.
                if (IsPlaying)
                {
                    PlayerStateString = PausedString;
                }
                else
                {
                    PlayerStateString = PlayingString;
                }

                // Playback is paused once the playhead passes the project end, for example beyond
                // 30,000,000,000 ns when End is 30 s.
                if (position > (ulong)(m_project.End * NanoSecondsPerSecond))
                {
                    _playerHost.Pause();
                }

                // In ready state the host reports 0 as the position.
                if (_playerHost.IsPipelineInReadyState())
                {
                    position = 0;
                }

                // A message is sent only when the position changed since the last broadcast, and
                // it carries this instance as sender.
                if (position != lastPositionSent)
                {
                    lastPositionSent = position;
                    _position = position;

                    TimelinePositionInfo info = new TimelinePositionInfo(this, position);
                    TimelinePositionChanged msg = new TimelinePositionChanged(info);

                    Messenger.Default.Send(msg, m_project);
                }
            }
        }

        public TimeSpan TimelinePosition
        {
            get
            {
                return timelinePosition;
            }
            set
            {
                timelinePosition = value;
                RaisePropertyChanged("TimelinePosition");
            }
        }

        private void HandleTrackSelectInfoMessage(TrackSelectInfoMessage msg)
        {
            // The info message is turned into a TrackSelectMessage so both kinds follow one path.
            HandleTrackSelectMessage(new TrackSelectMessage(msg.Display, msg.TrackSelected, msg.Sender));
        }

        private void HandleTrackSelectMessage(TrackSelectMessage msg)
        {
            // Display 0 selects the bin for channel 1 and any other display selects the bin for
            // channel 2. Track numbers index m_project.MediaBins.
            long TrackSelected = msg.TrackSelected;

            // Playback pauses for every message, including messages that the checks below reject.
            pause();

            // && binds tighter than ||. The method returns when there is no local sender, or when
            // the sender is not a TimelineViewModel while a first bin is already selected. So
            // another sender can still set the selection while selectedBin1 is null.
            if (msg.LocalSender == null || msg.LocalSender.GetType() != typeof(TimelineControl.TimelineViewModel) && this.selectedBin1 != null)
            {
                return;
            }

            // Only a change of track or display does any work. Repeating the current selection
            // leaves the player as it is.
            if (TrackSelected != lastTrackSelected || msg.Display != lastDisplaySelected)
            {
                _videoPlayerIsValid = false;

                _playerHost.IsPlaying();
                lastTrackSelected = msg.TrackSelected;
                lastDisplaySelected = msg.Display;

                // The index must lie in 0 to Count - 1. Any other value clears that display's
                // selection and returns without a rebuild, leaving the video side marked stale.
                if (m_project.MediaBins != null && m_project.MediaBins.Count > 0 && m_project.MediaBins.Count > TrackSelected && TrackSelected >= 0)
                {

                    if (msg.Display == 0)
                    {
                        selectedBin1 = m_project.MediaBins[(int)TrackSelected];
                        // The aspect-ratio properties are computed from the selected bin, so the
                        // change is announced for the display that changed.
                        RaisePropertyChanged("channel1AspectRatio");
                    }
                    else
                    {
                        selectedBin2 = m_project.MediaBins[(int)TrackSelected];
                        RaisePropertyChanged("channel2AspectRatio");
                    }
                }
                else
                {

                    if (msg.Display == 0)
                    {
                        selectedBin1 = null;
                        RaisePropertyChanged("channel1AspectRatio");
                    }
                    else
                    {
                        selectedBin2 = null;
                        RaisePropertyChanged("channel2AspectRatio");
                    }
                    return;
                }

                // With a stale audio side nothing is rebuilt here; the next play or seek rebuilds
                // both sides.
                if (playerIsValid)
                {
                    ulong position = _playerHost.GetPosition();

                    ulong end = (ulong)(m_project.End * NanoSecondsPerSecond);
                    // Within binShimLength of the end, both sides are rebuilt and the playhead is
                    // restored. For example, with End = 30 s any position from 29,940,000,000 ns
                    // on takes this path. Otherwise only the video channels are rebuilt.
                    if (position >= end - (ulong)binShimLength)
                    {
                        ResetPlayer();
                        VResetPlayer();
                        seek(position);
                    }
                    else
                    {
                        VResetPlayer();
                    }
                }
            }
        }

        #endregion Message Handling

        #region Event Handlers

        private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Status"))
            {
                if (m_project.Status == WELSATROMediaPreparationStatus.AUDIO_SILENT || m_project.Status == WELSATROMediaPreparationStatus.ASSET_PROCESSING_COMPLETE)
                {
                }
            }
        }

        private void OnProjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only changes raised by a project are handled.
            if (!(sender is IPDNProject))
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IPDNMediaBin newItem in e.NewItems)
                    {
                        // A new bin gets the same handlers as the bins wired in the constructor,
                        // then gets an audio layer through OnAddBin.
                        newItem.CollectionChanged += new NotifyCollectionChangedEventHandler(OnBinCollectionChanged);
                        newItem.PropertyChanged += new PropertyChangedEventHandler(OnBinPropertyChanged);
                        OnAddBin(newItem);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (IPDNMediaBin item in e.OldItems)
                    {
                        // A new delegate instance works for unhooking, because delegates compare
                        // equal when target and method match.
                        item.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnBinCollectionChanged);
                        item.PropertyChanged -= new PropertyChangedEventHandler(OnBinPropertyChanged);
                        OnDeleteBin(item);
                    }
                    break;

                // Reset and Move change bin order or content in bulk, so both sides are rebuilt
                // from scratch.
                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Move:
                    ResetPlayer();
                    VResetPlayer();
                    break;
            }
        }

        private void RemoveMedia(IPDNMedia mediaObject)
        {
            logString("In remove media \n");
            // Seconds are converted to nanoseconds before being compared with the playhead. For a
            // media spanning 4 s to 9 s, a playhead at 5,000,000,000 ns lies inside it and
            // triggers an immediate rebuild with the position restored. Otherwise both sides are
            // only marked stale.
            ulong position = _playerHost.GetPosition();

            if ((decimal)mediaObject.StartSecondsUsingClipGroup * NanoSecondsPerSecond <= position && (decimal)mediaObject.EndUsingClipGroup * NanoSecondsPerSecond >= position)
            {
                logString("In remove media, resetting player \n");
                ResetPlayer();
                VResetPlayer();
                seek(position);
            }
            else
            {
                logString("In remove media \n");
                playerIsValid = false;
                _videoPlayerIsValid = false;
            }
        }

        private void AddMediaFromUI(IPDNMedia media)
        {
            logString("Add Media UI\n");
            // Only fully processed media are added, and only into a valid player. Everything else
            // waits for the next full rebuild.
            if (media.Status != WELSATROMediaPreparationStatus.ASSET_PROCESSING_COMPLETE || playerIsValid == false)
            {
                return;
            }

            // The media goes onto its bin's audio layer. The indexer throws if that bin has no
            // layer yet.
            AddMediaToPlayer(media, m_layerMap[media.MediaBin], false);

            // Reads as bin1, or bin2 while in two-up mode. If the new clip covers the last
            // broadcast position in a shown bin, the video channels are rebuilt so that the clip
            // shows. For example, start 10 s with duration 5 s covers positions 10,000,000,000 to
            // 15,000,000,000 ns.
            if (media.MediaBin == selectedBin1 || media.MediaBin == selectedBin2 && InTwoUpMode == true)
            {
                lock (media.MediaBin.Project)
                {
                    ulong clipDuration = (ulong)(media.ClipDuration * NanoSecondsPerSecond);
                    ulong clipStart = (ulong)(media.StartUsingClipGroup * NanoSecondsPerSecond);

                    if (clipStart <= lastPositionSent && clipStart + clipDuration >= lastPositionSent)
                    {
                        VResetPlayer();
                    }
                }
            }
        }

        private void OnBinCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is IPDNMediaBin))
                return;

            /*
             * If isSyncing is true, the Timeline is responsible for 
             * notifying the MediaPlayer of when it is safe to Rebuild
             * which it does based on the RebuildTimelineMessages generated
             * by the Timeline's VM. Otherwise, reset the pipeline with each
             * CollectionChanged event.
             */
            if (isSyncing)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        IPDNMedia mediaObject = (IPDNMedia)e.NewItems[i];
                        // Each new media object gets a status handler, so it can reach the player
                        // later, once its processing completes.
                        mediaObject.PropertyChanged += new PropertyChangedEventHandler(OnMediaObjectPropertyChanged);
                        if (playerIsValid == true)
                        {
                            AddMediaFromUI(mediaObject);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        IPDNMedia mediaObject = (IPDNMedia)e.OldItems[i];
                        mediaObject.PropertyChanged -= new PropertyChangedEventHandler(OnMediaObjectPropertyChanged);
                        if (playerIsValid == true)
                        {
                            RemoveMedia(mediaObject);
                        }
                    }
                    break;
            }

            // Recomputed after every handled add or remove, from the project's total clip count.
            ProjectContainsMedia = m_project.TotalClips() != 0;

        }

        private void OnMediaObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Status to ASSET_PROCESSING_COMPLETE does anything. The media is
            // then added to the player as audio.
            IPDNMedia media = (IPDNMedia)sender;
            switch (e.PropertyName)
            {
                case "Status":
                    if (media.Status == WELSATROMediaPreparationStatus.ASSET_PROCESSING_COMPLETE)
                    {
                        AddMediaFromUI(media);
                    }
                    break;
                case "TimelinePosition":
                default:
                    break;
            }
        }

        private void OnAddBin(IPDNMediaBin bin)
        {
            // Nothing happens while the player is stale or syncing, because the next ResetPlayer
            // creates a layer for every bin. A bin that already has a layer is skipped, so
            // duplicate add notifications are harmless.
            if (playerIsValid == false || isSyncing)
            {
                return;
            }
            logString("Add Bin\n");
            if (m_layerMap.ContainsKey(bin))
            {
                return;
            }

            // stop rewinds to 0 and broadcasts that position before the layer is added.
            stop();

            logString("Adding Bin\n");
            // Only an empty layer is created. The new bin's media reach the player when they are
            // added to the bin or at the next full rebuild.
            int layer = _playerHost.CreateLayer(false, 1, true);
            m_layerMap.Add(bin, layer);
        }

        private void OnDeleteBin(IPDNMediaBin bin)
        {
            // A removed bin is not taken out of the host. Both sides are marked stale, so the next
            // play or seek rebuilds without it.
            if (playerIsValid == false || isSyncing)
            {
                return;
            }

            logString("Deleting bin, by invalidating player\n");
            playerIsValid = false;
            _videoPlayerIsValid = false;
        }

        private void setTrackVolume(double GainDB, IPDNMediaBin currentBin)
        {
            logString("Edit volume for bin\n");
            // Applies gain and mute to the bin's layer. The bin must already have an entry in
            // m_layerMap, because the indexer throws otherwise.
            if (_playerIsValid)
            {
                int layer = m_layerMap[currentBin];
                _playerHost.SetVolume(layer, GainDB, currentBin.IsMute);
            }
        }

        private void OnBinPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            /*
             * If isSyncing is false, allow the MediaPlayer to handle
             * the events. Otherwise, let the Timeline's VM be responsible for
             * telling the MediaPlayer to rebuild after the changes are made.
             * This is to prevent server exception when more then one logger
             * is being synced at once.
             */
            if (isSyncing)
            {
                return;
            }

            if (!playerIsValid)
            {
                return;
            }

            IPDNMediaBin bin = sender as IPDNMediaBin;
            string prop = e.PropertyName;
            switch (prop)
            {

                case "Gain_dB":
                    // A gain change on a muted or empty bin is not sent. A muted bin therefore
                    // stays silent, and its stored Gain_dB takes effect when mute is turned off.
                    if (bin.MediaSet.Count !=  0 && !bin.IsMute)
                    {
                        setTrackVolume(bin.Gain_dB, bin);
                    } 
                    break;

                case "IsMute":
                    // Unmuting sends the current gain together with the new mute flag.
                    if (bin.MediaSet.Count != 0)
                    {
                        setTrackVolume(bin.Gain_dB, bin);
                    }
                    break;
            }
        }

        #endregion Event Handlers

        #region Public Status and Control

        ~TimelinePlayerViewModel()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {

            // The disposed flag makes every call after the first do nothing.
            if (!disposed)
            {
                // Event handlers and messages are unhooked, and the position timer stopped, only on
                // explicit Dispose. The finalizer path just releases the native player through
                // Cleanup.
                if (disposing)
                {
                    if (IsPlaying)
                    {
                        pause();
                    }
                    timelinePositionUpdateTimer.Stop();

                    // Unwire events
                    foreach (IPDNMediaBin bin in m_project.MediaBins)
                    {
                        bin.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnBinCollectionChanged);
                        bin.PropertyChanged -= new PropertyChangedEventHandler(OnBinPropertyChanged);

                        foreach (IPDNMedia media in bin.MediaSet)
                        {
                            media.PropertyChanged -= new PropertyChangedEventHandler(OnMediaObjectPropertyChanged);
                        }
                    }

                    m_project.PropertyChanged -= new PropertyChangedEventHandler(OnProjectPropertyChanged);
                    m_project.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnProjectCollectionChanged);

                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<TrackSelectMessage>(
                        this,
                        m_project,
                        HandleTrackSelectMessage);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<TrackSelectInfoMessage>(
                        this,
                        m_project,
                        HandleTrackSelectInfoMessage);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<TimelinePositionChanged>(
                        this,
                        m_project,
                        HandlePositionChangedMessage);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<SyncStateChanged>(
                        this,
                        m_project,
                        HandleSyncState);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<MediaPrepCompletedMessage>(
                        this,
                        m_project,
                        HandlerMediaPrepComplete);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<TwoUpModeChangingMessage>(
                        this,
                        HandleTwoUpMode);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<ConsolidatingTracksMessage>(
                        this,
                        HandleTrackConsolidation);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<BinOrderingStateMessage>(
                        this,
                        HandleBinOrdering);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<BinOrderingMoveOperationMessage>(
                        this,
                        HandleOrderingMove);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<TimelineUpdate>(
                        this,
                        HandlerTimelineUpdate);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<ClipMoveMessage>(
                        this,
                        HandleClipMove);
                    
                    // Only the per-instance copy is deleted. The run-directory file used after a
                    // failed copy stays in place, and a failed delete is only logged.
                    if (!doNotDeleteSlug)
                    {
                        try
                        {
                            File.Delete(slugFilename);
                        }
                        catch (Exception)
                        {
                            WELSATROCommon.PLogUtil.PDatedLogMs("Could not delete temporary padding file");
                        }
                    }
                }
                Cleanup();
                disposed = true;
            }
        }

        public override double channel1AspectRatio
        {
            get
            {
                // Width over height of the selected bin's image. For example, 1920 x 1080 gives
                // about 1.778. With no bin or no image size, the default is returned.
                if (selectedBin1 != null)
                {
                    if (selectedBin1.ImageSize != null)
                    {
                        Size size = (Size)selectedBin1.ImageSize;
                        return size.Width / size.Height;
                    }
                }
                return defaultAspectRatio;
            }
        }

        public override double channel2AspectRatio
        {
            get
            {
                // Same computation for the bin shown on channel 2.
                if (selectedBin2 != null)
                {
                    if (selectedBin2.ImageSize != null)
                    {
                        Size size = (Size)selectedBin2.ImageSize;
                        return size.Width / size.Height;
                    }
                }
                return defaultAspectRatio;
            }
        }

        public bool OutputConnected
        {
            get { return isOutputConnected; }
            set { isOutputConnected = value; }
        }

        #endregion Media Bin handlers

        public override void signalUIConnected()
        {
            // This is where the player is first built: isOutputConnected gates both ResetPlayer
            // and VResetPlayer. Because ResetPlayer runs first, VResetPlayer starts at position 0,
            // and the player is left paused.
            this.isOutputConnected = true;
            ResetPlayer();
            VResetPlayer();
            pause();
        }

        #region Properties

        public string PlayerStateString
        {
            get
            {
                return _PlayerStateString;
            }
            set
            {
                // A change notification is raised only when the value actually changes.
                if (_PlayerStateString != value)
                {
                    _PlayerStateString = value;
                    RaisePropertyChanged("PlayerStateString");
                }
            }
        }
        /// <summary>
        /// True only after a ResetPlayer that found at least one media object. Handlers set it
        /// false to defer the audio rebuild to the next play or seek.
        /// </summary>
        public bool playerIsValid {//false if saved sequences has been changed
            get
            {
                return _playerIsValid;
            }
            set
            {
                if (_playerIsValid != value)
                {
                    _playerIsValid = value;
                    RaisePropertyChanged("playerIsValid");
                }
            }
        }

        public bool ProjectContainsMedia
        {
            get
            {
                return _ProjectContainsMedia;
            }
            set
            {
                if (_ProjectContainsMedia != value)
                {
                    _ProjectContainsMedia = value;
                    RaisePropertyChanged("ProjectContainsMedia");
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// The body is empty, so logString calls produce no output. Log lines that are written go
        /// through PLogUtil.
        /// </summary>
        private void logString(String message)
        {
        }

        #region PrivateMemberVariables

        /// <summary>
        /// Used for a channel with no selected bin, or when the bin has no image size.
        /// </summary>
        private double defaultAspectRatio = 1.78;

        /// <summary>
        /// Shared by all instances, so each instance gets a different padding file name.
        /// </summary>
        private static int SlugCounter = 0;

        public const string PlayingString = "4";
        public const string PausedString = ";";

        private bool enabled;
        private IPDNProject m_project;

        private PlaySpeedTable speedTable;
        /// <summary>
        /// Same value as NanoSecondsPerSecond. It is used for seconds-to-nanoseconds conversions in
        /// several methods.
        /// </summary>
        decimal GSTSecond = 1000000000;
        /// <summary>
        /// 60,000,000 ns, which is 60 ms. It is subtracted from a seek that lands exactly on a
        /// bin's end, and it marks the near-end zone in track selection.
        /// </summary>
        decimal binShimLength = 60000000;

        private TwoUpPlayer _playerHost; //differs from base class
        /// <summary>
        /// Maps each bin to the host audio layer created for it. Cleared and refilled by
        /// ResetPlayer.
        /// </summary>
        private Dictionary<IPDNMediaBin, int> m_layerMap;
        /// <summary>
        /// Maps each audio media to the file ids addFile returned, indexed by sub-clip Index. An
        /// entry also stops the same media from being added twice.
        /// </summary>
        private Dictionary<IPDNMedia, int[]> m_mediaMap;

        private DispatcherTimer timelinePositionUpdateTimer;

        private bool _playerIsValid;//false if saved sequences has been changed
        private string _PlayerStateString;
        private bool InTwoUpMode;
        private bool _videoPlayerIsValid;//false if saved sequences has been changed
        Mutex positionMutex;

        bool isOutputConnected;

        /// <summary>
        /// While true, the first play seeks to 0 before playing. seek and seekEnd clear it.
        /// </summary>
        private bool firstPlay;

        /// <summary>
        /// Depth of nested TimelineUpdate start messages. A rebuild happens only when it returns to
        /// zero.
        /// </summary>
        private int drasticChangeCounter;

        /// <summary>
        /// Set by ResetPlayer so that the next VResetPlayer restarts at 0 rather than reading the
        /// host position.
        /// </summary>
        private bool resetWasCalled;

        string slugFilename;
        private bool doNotDeleteSlug;

        private bool _ProjectContainsMedia;

        private const int seekFailureLimit = 3;

        private IPDNMediaBin selectedBin1;
        private IPDNMediaBin selectedBin2;

        private ulong _position;
        /// <summary>
        /// Last position broadcast or adopted. Used to drop unchanged ticks and echoed messages.
        /// </summary>
        private ulong lastPositionSent;
        private bool isSyncing;
        private TimeSpan timelinePosition;

        private bool m_Video1HasPlayableVideo;
        private bool m_Video2HasPlayableVideo;

        private long lastTrackSelected;
        private int lastDisplaySelected;

        private bool disposed;

        #endregion

        #region Public members
        public override bool IsPlaying
        {
            // A host that does not exist counts as not playing.
            get
            {
                if (_playerHost == null)
                {
                    return false;
                }
                else
                {
                    return _playerHost.IsPlaying();
                }
            }
        }

        public double currentPlaySpeed
        {
            get;
            set;
        }
        public ulong Position
        {
            get
            {
                return _position;
            }
            // Seeks only while enabled, but stores the value in either case.
            set
            {
                if (enabled)
                {
                    seek(value);
                }
                _position = value;
            }
        }


        public override void seekEnd()
        {
            // Seeks to End when it is set, otherwise to Start + Duration. Clearing firstPlay keeps
            // the next play from jumping back to 0.
            ulong position = 0;

            if (firstPlay)
            {
                firstPlay = false;
            }

            if (m_project.End != null)
            {
                position = (ulong)(m_project.End * NanoSecondsPerSecond);
            }
            else
            {
                position = (ulong)(m_project.Start * NanoSecondsPerSecond + m_project.Duration * NanoSecondsPerSecond);
            }
            this.seek(position);
            // seek may pull the target back by the 60 ms shim. lastPositionSent and the broadcast
            // still carry the unshifted end, for example 30,000,000,000 ns for End = 30 s.
            lastPositionSent = position;

            TimelinePositionInfo info = new TimelinePositionInfo(this, position);
            TimelinePositionChanged msg = new TimelinePositionChanged(info);

            Messenger.Default.Send(msg, m_project);
        }

        public override void playFaster()
        {
            // Moves currentPlaySpeed one step up in the speed table; playSlower below moves it one
            // step down.
            currentPlaySpeed = speedTable.getNextSpeed(this.currentPlaySpeed);
        }

        public override void playSlower()
        {
            currentPlaySpeed = speedTable.getPrevSpeed(this.currentPlaySpeed);
        }

        #region PRIVATE METHODS
        private void ResetPlayer()
        {
            logString("Resetting player \n");
            // Without a connected output or a project, nothing is built and the stale flags stay
            // as they are.
            if (!isOutputConnected || m_project == null )
            {

                logString("Output not connected yet, not performing reset");
                return;
            }
            resetWasCalled = true;
            // The host is reset before the maps are cleared. Layer indices from before are
            // therefore meaningless, and every bin gets a fresh layer in the project's bin order.
            _playerHost.ResetPlayer();

 
            int veryTopLayer = -1;

            m_layerMap.Clear();
            m_mediaMap.Clear();
            bool created = false;
            foreach (IPDNMediaBin bin in m_project.MediaBins)
            {
                // Every bin gets a layer, even an empty one, so setTrackVolume and AddMediaFromUI
                // can find it later.
                int currentLayer = _playerHost.CreateLayer(false, veryTopLayer, true);
                m_layerMap.Add(bin, currentLayer);
                foreach (IPDNMedia media in bin.MediaSet)
                {
                    AddMediaToPlayer(media, currentLayer, false);
                    created = true;
                }
            }
            // created turns true as soon as any bin holds a media object, even if AddMediaToPlayer
            // skipped it. With no media at all the player stays invalid, and the next play or seek
            // tries again.
            playerIsValid = created;

            // A nonzero status from Ready is logged, but the layers stay as built.
            int readyStatus = _playerHost.Ready();

            if (readyStatus != 0)
            {
                WELSATROCommon.PLogUtil.PDatedLogWithLevel(logLevels.ErrorRecoverable, "Could not set ready state");
            }
        }

        public override bool Video1HasPlayableVideo
        {
            get
            {
                return m_Video1HasPlayableVideo;
            }
            set
            {
                // The channel is visible when it has playable video and hidden otherwise. The
                // overlay appears only for a video bin that holds media of which none is playable.
                m_Video1HasPlayableVideo = value;
                Video1Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

                Video1OverlayVisibility = selectedBin1 != null 
                    && selectedBin1.MediaSet.Count > 0 
                    && value == false 
                    && selectedBin1.MediaType == WELSATROMediaType.VIDEO 
                    ? System.Windows.Visibility.Visible 
                    : System.Windows.Visibility.Hidden;
            }
        }

        public override bool Video2HasPlayableVideo
        {
            get
            {
                return m_Video2HasPlayableVideo;
            }
            set
            {
                m_Video2HasPlayableVideo = value;

                // When two-up visibility is collapsed, channel 2 is collapsed as well. Otherwise
                // it follows the flag like channel 1, and its overlay also requires two-up
                // visibility.
                Video2Visibility = TwoUpModeVisibility == System.Windows.Visibility.Collapsed 
                    ? System.Windows.Visibility.Collapsed 
                    : value 
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Hidden;

                Video2OverlayVisibility = selectedBin2 != null 
                    && selectedBin2.MediaSet.Count > 0 
                    && value == false 
                    && TwoUpModeVisibility == System.Windows.Visibility.Visible 
                    && selectedBin2.MediaType == WELSATROMediaType.VIDEO 
                    ? System.Windows.Visibility.Visible 
                    : System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Counts playable media in each shown bin and sets the two flags. Audio bins count 0, and
        /// bin2 counts only in two-up mode. For example, a video bin with three media of which one
        /// is playable sets the flag true.
        /// </summary>
        private void CheckHasValidVideoFiles()
        {

            int video1Count = 0;
            if (selectedBin1 != null && selectedBin1.MediaType != WELSATROMediaType.AUDIO)
            {
                foreach (IPDNMedia media in selectedBin1.MediaSet)
                {
                    if (media.IsVideoPlayable)
                    {
                        video1Count++;
                    }
                }
            }

            int video2Count = 0;
            if (InTwoUpMode == true && selectedBin2 != null && selectedBin2.MediaType != WELSATROMediaType.AUDIO)
            {
                {
                    foreach (IPDNMedia media in selectedBin2.MediaSet)
                    {
                        if (media.IsVideoPlayable)
                        {
                            video2Count++;
                        }
                    }
                }
            }
            Video1HasPlayableVideo = (video1Count > 0);
            Video2HasPlayableVideo = (video2Count > 0);
        }

        void paddTrackEnd()
        {
            // By default the padding covers the last second before End, for example 29 s to 30 s
            // when End is 30 s.
            ulong projectEndInNanoseconds = (ulong)(m_project.End * GSTSecond);
            ulong paddingTime = (ulong)NanoSecondsPerSecond;

            ulong paddingStart = projectEndInNanoseconds - paddingTime;

            if (selectedBin1 != null)
            {
                if (selectedBin1.EndUsingClipGroups == null)
                {
                    return;
                }
                // When bin1 ends early, the padding fills from bin1's end to End. For example, a
                // bin ending at 25 s with End 30 s gives a 5 s padding. A gap under 100,000,000 ns
                // (0.1 s) gets no padding, and a bin with no end value gets none either.
                if ((decimal)selectedBin1.EndUsingClipGroups * GSTSecond < projectEndInNanoseconds)
                {
                    paddingStart = (ulong)((decimal)selectedBin1.EndUsingClipGroups * GSTSecond);
                    paddingTime = projectEndInNanoseconds - paddingStart;
                    if (paddingTime < 100000000)
                    {
                        return;
                    }
                }
            }

            // The padding clip always goes onto video channel 1.
            _playerHost.addVideoFile(new Uri(slugFilename), 1, paddingStart, 0, paddingTime, paddingTime);

        }

        private void AddMediaToPlayer(IPDNMedia media, int layerIndex, bool isVideo)
        {
            // Location records how far the conversion got, so the catch block can log where the
            // failure happened.
            string Location = "Start";

            try
            {
                // Media that are not ready, or whose first file is missing, are skipped without
                // error and picked up at a later rebuild.
                if (media.Status == WELSATROMediaPreparationStatus.MEDIA_PATH_NOT_READY || media.Status == WELSATROMediaPreparationStatus.ASSET_PROCESSING_NOT_READY)
                {
                    return;
                }

                if (!File.Exists(media.FirstMediaPath))
                {
                    return;
                }

                if (isVideo)
                {
                    if (media.IsVideoPlayable == false || media.VideoSubTracks.Count == 0)
                    {
                        return;
                    }
                }
                else
                {
                    // Audio is skipped when there is no audio sub-track, when the media is already
                    // in m_mediaMap, or when it is marked silent.
                    if (media.AudioSubTracks.Count == 0 || m_mediaMap.ContainsKey(media) == true || media.Status == WELSATROMediaPreparationStatus.AUDIO_SILENT)
                    {
                        return;
                    }
                    // New audio in a shown bin marks the video channels stale, so they are rebuilt
                    // at the next play or seek.
                    if (media.MediaBin == selectedBin1 || (InTwoUpMode == true && media.MediaBin == selectedBin2))
                    {
                        _videoPlayerIsValid = false;
                    }
                }

                // Only the first video or audio sub-track is used. Its sub-clips are read in
                // order.
                ReadOnlyCollection<IPDNSubClip> subClipList = isVideo ? media.VideoSubTracks[0].SubClips : media.AudioSubTracks[0].SubClips;
                int[] subClipMappings = new int[subClipList.Count];

                Location = "Begin set clipDuration";
                ulong clipDuration = (ulong)(media.ClipDuration * NanoSecondsPerSecond);

                Location = "Begin set clipInpoint";
                ulong clipInpoint = (ulong)(media.In * NanoSecondsPerSecond);

                Location = "Begin set clipStart";
                // Timeline start of the media, in nanoseconds. For example, 12 s becomes
                // 12,000,000,000 ns.
                ulong clipStart = (ulong)((decimal)media.StartSecondsUsingClipGroup * NanoSecondsPerSecond);
                Location = "End set clipStart";
                ulong totalSubclipDurationSofar = 0;

                foreach (IPDNSubClip clip in subClipList)
                {
                    if (totalSubclipDurationSofar >= clipInpoint + clipDuration)
                    {
                        break;
                    }
                    Location = "Begin set subClipDuration";
                    ulong subClipDuration = (ulong)(clip.Duration * NanoSecondsPerSecond);
                    Location = "End set subClipDuration";
                    // Sub-clips lie back to back in the media's source. Only those reaching past
                    // the in-point are placed, and none past In + ClipDuration.
                    // For example, with sub-clips of 4 s and 6 s, In = 5 s and ClipDuration = 3 s,
                    // the first is skipped and the second gives antecedent = 1 s and overlap = 3
                    // s.
                    if (totalSubclipDurationSofar + subClipDuration > clipInpoint)
                    {
                        ulong antecedent = clipInpoint <= totalSubclipDurationSofar ? 0 : clipInpoint - totalSubclipDurationSofar;
                        ulong overlapThisClip = subClipDuration - antecedent;
                        ulong timeFinishing = totalSubclipDurationSofar + antecedent + overlapThisClip;
                        // This trims the last placed sub-clip so the media ends at In +
                        // ClipDuration in the source and does not run to the end of the sub-clip.
                        if (timeFinishing > clipInpoint + clipDuration)
                        {
                            overlapThisClip -= (timeFinishing - (clipInpoint + clipDuration));
                        }
                        ulong overlapAllClips = overlapThisClip + antecedent;

                        Uri path = new Uri(clip.Path);

                        // Each sub-clip is placed at the media's timeline start plus the source
                        // offset at which that sub-clip begins.
                        ulong startPos = clipStart + totalSubclipDurationSofar;

                        if (isVideo)
                        {
                            _playerHost.addVideoFile(path, layerIndex, startPos, antecedent, overlapAllClips, subClipDuration);
                        }
                        else
                        {
                            // Audio plays from the proxy file when the sub-clip has one. Video
                            // always uses the main path.
                            if (clip.ProxyPath != null)
                            {
                                path = new Uri(clip.ProxyPath);
                            }
                            // Stored by the sub-clip's own Index, so Index must be below the
                            // number of sub-clips. Entries for skipped sub-clips stay 0.
                            subClipMappings[clip.Index] = _playerHost.addFile(path, layerIndex, startPos, antecedent, overlapAllClips, subClipDuration, media.MediaBin.Gain_dB, media.MediaBin.IsMute);
                        }
                    }
                    totalSubclipDurationSofar += subClipDuration;
                }
                // Audio media are recorded even when no sub-clip was placed, so they are not added
                // again until ResetPlayer clears the maps.
                if (isVideo == false)
                {
                    m_mediaMap.Add(media, subClipMappings);
                }
            }
            catch
            {
                // Logs the Location marker and the media's timing values, then rethrows the
                // original exception.
                if (media.Name != null)
                {
                    WELSATROCommon.PLogUtil.PLog("In TimelinePlayerViewModel.AddMediaToPlayer media name " + media.Name + " Exception state = " + Location);
                }
                else
                {
                    WELSATROCommon.PLogUtil.PLog("In TimelinePlayerViewModel.AddMediaToPlayer  Exception state = " + Location);
                }
                WELSATROCommon.PLogUtil.PLog("In TimelinePlayerViewModel.AddMediaToPlayer Exception ClipDuration = " + media.ClipDuration.value + "/" + media.ClipDuration.timescale + " In = " + media.In.value + "/" + media.In.timescale + " StartSecondsUsingClipGroup = " + media.StartSecondsUsingClipGroup);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds video channels 1 and 2 from the selected bins and puts the playhead back. It
        /// needs a connected output and a project, as ResetPlayer does.
        /// </summary>
        private void VResetPlayer()
        {
            if (!isOutputConnected || m_project == null )
            {

                logString("Output not connected yet, not performing Vreset");
                return;
            }
            WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer start");

            // Holds the project lock for the whole rebuild. AddMediaFromUI takes a lock on its
            // bin's project before deciding to call this method.
            lock (m_project)
            {
                string Location = "Start";
                try
                {
                    ulong _tempPosition;
                    CheckHasValidVideoFiles();

                    // Right after ResetPlayer the position restarts at 0. Otherwise the current
                    // host position is kept for restoring.
                    if (resetWasCalled == true)
                    {
                        resetWasCalled = false;
                        _tempPosition = 0;
                    }
                    else
                    {
                        _tempPosition = _playerHost.GetPosition();
                    }

                    _playerHost.Stop();

                    // Both channels are emptied before refilling, so a bin that is no longer
                    // selected leaves nothing behind.
                    _playerHost.ClearVideoChannel(1);
                    _playerHost.ClearVideoChannel(2);
                    // With no first bin selected, the channels stay empty. The method returns
                    // inside the lock without restoring the position or marking video valid, so
                    // the next play or seek calls it again.
                    if (selectedBin1 == null)
                    {
                        return;
                    }
                    if (selectedBin1.MediaType == WELSATROMediaType.VIDEO)
                    {
                        if (Video1HasPlayableVideo == true)
                        {
                            foreach (IPDNMedia media in selectedBin1.MediaSet)
                            {
                                AddMediaToPlayer(media, 1, true);
                            }
                        }
                    }
                    // Padding is added whenever a first bin is selected, whatever its media type.
                    paddTrackEnd();

                    if (InTwoUpMode == true && selectedBin2 != null)
                    {
                        if (selectedBin2.MediaType == WELSATROMediaType.VIDEO)
                        {
                            if (Video2HasPlayableVideo == true)
                            {
                                foreach (IPDNMedia media in selectedBin2.MediaSet)
                                {
                                    AddMediaToPlayer(media, 2, true);
                                }
                            }
                        }
                    }

                    // When channel 1 has nothing playable, a 2 s clip from the run directory is
                    // placed at 0 on channel 1 so that the channel has content.
                    if (Video1HasPlayableVideo == false)
                    {
                        ulong shortTime = 2 * (ulong)NanoSecondsPerSecond;
                        string attemptedLocation = Assembly.GetExecutingAssembly().Location;
                        string attemptedPath = Path.GetDirectoryName(attemptedLocation);
                        string slugFileInRunDir = attemptedPath + "\\ShortClip.mp4";
                        _playerHost.addVideoFile(new Uri(slugFileInRunDir), 1, 0, 0, shortTime, shortTime);
                    }

                    WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer clips added");

                    // The application is muted around a brief play between two pauses, so the play
                    // step is not heard. The pipeline ends paused.
                    GESUtil.SetApplicationMute(true);
                    WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer muted");
                    _playerHost.Pause();
                    WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer paused");

                    _playerHost.Play();
                    WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer playing");
                    _playerHost.Pause();
                    WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer paused");
                    GESUtil.SetApplicationMute(false);
                    WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer unmuted");
                    if (m_project.End != null)
                    {
                        Location = "Check set _tempPosition";
                        if (_tempPosition >= (ulong)(m_project.End * GSTSecond))
                        {
                            Location = "Begin set _tempPosition";
                            // Parks a position at or past the project end just under the end: for
                            // End = 10 s this is 9.9e9 ns, and for End under 0.1 s it is 0. The
                            // position is saved before the video channels are cleared and restored
                            // only after the rebuild.
                            _tempPosition = (ulong)Math.Max(0, m_project.End * GSTSecond - 100000000);
                            Location = "End set _tempPosition";
                        }
                    }

                    // Bins with more than ten media and playable video get a one-second wait
                    // before the position is restored.
                    if ((selectedBin1.MediaSet.Count > 10 && Video1HasPlayableVideo) || 
                        (selectedBin2 != null && InTwoUpMode && selectedBin2.MediaSet.Count > 10 && Video2HasPlayableVideo))
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // The return value is not checked here. Video is marked valid once the
                    // position is set.
                    _playerHost.SetPosition(_tempPosition);
                    this._videoPlayerIsValid = true;
                    WELSATROCommon.PLogUtil.PDatedLogMs("VResetPlayer end");
                  
                }
                catch
                {
                    WELSATROCommon.PLogUtil.PLog("In TimelinePlayerViewModel.VResetPlayer Exception state = " + Location);
                    WELSATROCommon.PLogUtil.PLog("In TimelinePlayerViewModel.VResetPlayer Exception End = " + m_project.End.value + "/" + m_project.End.timescale) ;
                    throw;
                }
            }
        }

        /// <summary>
        /// Gives the bin's layer priority 0 and the other layers 1, 2 and so on, in the
        /// dictionary's enumeration order. A null bin, or a bin without a layer, changes nothing.
        /// </summary>
        private void SetBinLayerHighestPriority(IPDNMediaBin bin)
        {
            if (bin == null)
            {
                return;
            }
            if (!m_layerMap.ContainsKey(bin))
            {
                return;
            }

            uint tempOrderNumber = 1;
            foreach (IPDNMediaBin currentBin in m_layerMap.Keys)
            {
                if (currentBin != bin)
                {
                    _playerHost.SetLayerPriority(m_layerMap[currentBin], tempOrderNumber++);
                }
            }
            _playerHost.SetLayerPriority(m_layerMap[bin], 0);
        }

        /// <summary>
        /// Finds the bin that ends latest, using Start + Duration for bins without clip-group
        /// duration. Ties keep the first bin found. With no bins, the result is null and 0.
        /// </summary>
        private void GetLongestDurationBin(out IPDNMediaBin bin, out ulong binLength)
        {
            bin = null;
            binLength = 0;

            foreach (IPDNMediaBin currentBin in m_project.MediaBins)
            {
                decimal tempBinTime;

                if (currentBin.DurationUsingClipGroups != null)
                {
                    tempBinTime = (decimal)currentBin.DurationUsingClipGroups
                        + (decimal)currentBin.StartUsingClipGroups;
                }
                else
                {
                    tempBinTime = m_project.Start + m_project.Duration;
                }

                ulong tempBinLength = (ulong)(tempBinTime * GSTSecond);

                if (bin == null || tempBinLength > binLength)
                {
                    bin = currentBin;
                    binLength = tempBinLength;
                }
            }
        }

        public void seek(ulong seekposition) 
        {
            // Seeks are ignored entirely during a sync.
            if (isSyncing)
            {
               return;
            }

            if (firstPlay)
            {
                firstPlay = false;
            }
            _playerHost.GetPosition();
            // The upper limit is Start + Duration, not End.
            ulong end = (ulong)((m_project.Start + m_project.Duration) * GSTSecond);
            foreach (IPDNMediaBin bin in m_project.MediaBins)
            {
                decimal tempBinTime;

                if (bin.DurationUsingClipGroups != null)
                {
                    tempBinTime = (decimal)bin.DurationUsingClipGroups
                        + (decimal)bin.StartUsingClipGroups;
                }
                else
                {
                    tempBinTime = m_project.Start + m_project.Duration;
                }

                ulong tempBinLength = (ulong)(tempBinTime * GSTSecond);
                // A seek landing exactly on a bin's end is moved back by the 60 ms shim. For
                // example, a bin starting at 2 s with a 10 s duration ends at 12,000,000,000 ns,
                // and a seek there becomes 11,940,000,000. Only the first matching bin applies.
                if (tempBinLength == seekposition)
                {
                    seekposition -= (ulong)binShimLength;
                    break;
                }
            }
            // A seek past the limit is logged and dropped, and the player stays where it was.
            if (end < seekposition)
            {
                WELSATROCommon.PLogUtil.PDatedLogWithLevel(logLevels.ErrorRecoverable, "Error, trying to seek past end position");
	            return;
            }

            // Stale sides are rebuilt before seeking. A ResetPlayer here makes the following
            // VResetPlayer start from 0 before the seek sets the target.
            if (!playerIsValid)
            {
                timelinePositionUpdateTimer.Stop();
                ResetPlayer();
            }

            if (!_videoPlayerIsValid)
            {
                VResetPlayer();
            }

            int returnCode = _playerHost.SetPosition(seekposition);

            // If the host rejects the seek, the player is stopped, both sides are rebuilt and the
            // seek is tried once more. The second result is not checked.
            if (returnCode != 0)
            {
                _playerHost.Stop();
                _videoPlayerIsValid = false;
                ResetPlayer();
                VResetPlayer();
                _playerHost.SetPosition(seekposition);
            }
        }

        public override void playPause()
        {
            logString("In Play/Pause command\n");
            // The state string decides the action: PlayingString plays, and anything else pauses.
            if (PlayerStateString.CompareTo(PlayingString) == 0)
            {
                play();
            }
            else
            {
                pause();
            }
        }

        public void play()
        {
            logString("In Play command\n");
            // Rebuilds whatever is stale before starting, so edits made while paused are heard and
            // seen.
            if (!playerIsValid)
            {
                timelinePositionUpdateTimer.Stop();
                ResetPlayer();

            }

            if (!_videoPlayerIsValid)
            {
                VResetPlayer();
            }

            // Only the first play after construction starts from 0. Any earlier seek has already
            // cleared firstPlay.
            if (firstPlay)
            {
                firstPlay = false;
                seek(0);
            }

            int returnCode = _playerHost.Play();
            if (returnCode != 0)
            {
                WELSATROCommon.PLogUtil.PDatedLogWithLevel(logLevels.ErrorRecoverable, "Could not set Play State");
            }

            // The timer starts even if the host refused to play.
            timelinePositionUpdateTimer.Start();
        }
        public override void pause()
        {
            logString("In Pause command\n");
            // If the host rejects the pause, the failure is logged and setIsPlaying(false) is
            // skipped.
            int returnCode = _playerHost.Pause();
            if (returnCode != 0)
            {
                WELSATROCommon.PLogUtil.PDatedLogWithLevel(logLevels.ErrorRecoverable, "Could not set Pause State");
                return;
            }

            _playerHost.setIsPlaying(false);
        }

        /// <summary>
        /// Releases the host's resources. Dispose calls this on both the explicit path and the
        /// finalizer path.
        /// </summary>
        public override void Cleanup()
        {
            if (this._playerHost != null)
            {
                this._playerHost.Cleanup();
            }
        }

        public override void stop()
        {
            // Stops the host and the timer, runs one tick by hand to publish the position reached,
            // then pauses. It then resets lastPositionSent and broadcasts 0, so listeners end at
            // the start.
            _playerHost.Stop();
            timelinePositionUpdateTimer.Stop();
            timelinePositionUpdateTimer_Tick(this, new EventArgs());
            _playerHost.Pause();
            lastPositionSent = 0;

            TimelinePositionInfo info = new TimelinePositionInfo(this, 0);
            TimelinePositionChanged msg = new TimelinePositionChanged(info);

            Messenger.Default.Send(msg, m_project);

        }

        public override UIElement videoOutput1
        {
            get
            {
                // Each property exposes the host's UI element for one channel. The XAML side hosts
                // these elements.
                return _playerHost.window1;                
            }
        }

        public override UIElement videoOutput2
        {
            get
            {
                return _playerHost.window2;
            }

        }

        public override void seekNextFrame()
        {
            seekNextOrPreviousFrame(true);
        }

        public override void seekPreviousFrame()
        {
            seekNextOrPreviousFrame(false);
        }

        private void seekNextOrPreviousFrame(bool nextFrame)
        {
            CMTimeManaged.CMTime framePeriod = m_project.FramePeriod;
            ulong position = _playerHost.GetPosition();

            // Converts nanoseconds to frames, adds or subtracts one frame, and converts back. For
            // example, with a frame period of 1/25 s, a position of 1,000,000,000 ns is frame 25,
            // and stepping forward seeks to frame 26, which is 1,040,000,000 ns.
            double currentPositionInSeconds = position * 0.000000001;
            double currentPostionInFrames = currentPositionInSeconds * framePeriod.timescale / framePeriod.value;


            //we  don't need to be exact, because the final position set to the player we calculate against the 
            //gstreamer's time scale, so they won't be exactly the same
            //so just add or subtract one frame from the current position
            double nextFramePositionInFrames = nextFrame ? currentPostionInFrames + 1 : currentPostionInFrames - 1;
            double nextFramePositionInSeconds = nextFramePositionInFrames * framePeriod.value / framePeriod.timescale;
            ulong nextFramePostionInNanoSeconds = (ulong)(nextFramePositionInSeconds * (double)NanoSecondsPerSecond);

            seek(nextFramePostionInNanoSeconds);

            // Frame steps start the timer if needed, so the new position is broadcast.
            if (!this.timelinePositionUpdateTimer.IsEnabled)
            {
                this.timelinePositionUpdateTimer.Start();
            }
        }
        #endregion

        #endregion Public members


    }
}

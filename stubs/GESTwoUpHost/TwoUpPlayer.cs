// STAND-IN: this is not the real GESTwoUpHost. The real host is a GStreamer-based renderer with two
// video channels; it is not rebuilt here. This stand-in only keeps what the player tells it (layers,
// clips, volumes, priorities, the state and a clock-driven position) so that the player's code runs.
// It renders nothing: window1 and window2 are plain black elements.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GESTwoUpHost
{
    public class TwoUpPlayer
    {
        private class Clip
        {
            public Uri Path;
            public ulong Start;
            public ulong InPoint;
            public ulong Duration;
            public ulong FileDuration;
        }

        private class Layer
        {
            public uint Priority;
            public double GainDb;
            public bool Mute;
            public readonly Dictionary<int, Clip> Clips = new Dictionary<int, Clip>();
        }

        private readonly List<Layer> layers = new List<Layer>();
        private readonly Dictionary<int, List<Clip>> videoChannels = new Dictionary<int, List<Clip>>();
        private readonly Stopwatch clock = new Stopwatch();
        private int nextClipId;
        private ulong position;
        private bool playing;
        private bool ready;

        public TwoUpPlayer()
        {
            window1 = new Border { Background = Brushes.Black };
            window2 = new Border { Background = Brushes.Black };
        }

        public UIElement window1 { get; private set; }
        public UIElement window2 { get; private set; }

        public int CreateLayer(bool isVideo, int priority, bool isAudio)
        {
            layers.Add(new Layer { Priority = (uint)Math.Max(priority, 0) });
            return layers.Count - 1;
        }

        public void SetLayerPriority(int layer, uint priority)
        {
            layers[layer].Priority = priority;
        }

        public void SetVolume(int layer, double gainDb, bool mute)
        {
            layers[layer].GainDb = gainDb;
            layers[layer].Mute = mute;
        }

        public int addFile(Uri path, int layer, ulong start, ulong inPoint, ulong duration, ulong fileDuration, double gainDb, bool mute)
        {
            SetVolume(layer, gainDb, mute);
            layers[layer].Clips.Add(nextClipId, new Clip { Path = path, Start = start, InPoint = inPoint, Duration = duration, FileDuration = fileDuration });
            return nextClipId++;
        }

        public void addVideoFile(Uri path, int channel, ulong start, ulong inPoint, ulong duration, ulong fileDuration)
        {
            if (!videoChannels.ContainsKey(channel))
            {
                videoChannels[channel] = new List<Clip>();
            }
            videoChannels[channel].Add(new Clip { Path = path, Start = start, InPoint = inPoint, Duration = duration, FileDuration = fileDuration });
        }

        public void ClearVideoChannel(int channel)
        {
            videoChannels.Remove(channel);
        }

        public ulong GetPosition()
        {
            return playing ? position + (ulong)clock.Elapsed.Ticks * 100 : position;
        }

        public int SetPosition(ulong newPosition)
        {
            position = newPosition;
            clock.Restart();
            return 0;
        }

        public int Ready()
        {
            Stop();
            ready = true;
            return 0;
        }

        public int Pause()
        {
            setIsPlaying(false);
            ready = false;
            return 0;
        }

        public int Play()
        {
            setIsPlaying(true);
            ready = false;
            return 0;
        }

        public void Stop()
        {
            playing = false;
            ready = false;
            position = 0;
        }

        public bool IsPipelineInReadyState()
        {
            return ready;
        }

        public bool IsPlaying()
        {
            return playing;
        }

        public void setIsPlaying(bool isPlaying)
        {
            SetPosition(GetPosition());
            playing = isPlaying;
        }

        public void ResetPlayer()
        {
            Stop();
            layers.Clear();
            videoChannels.Clear();
        }

        public void Cleanup()
        {
            ResetPlayer();
        }
    }
}

/*
 * Defines the abstract player view model that a player window binds to: subclasses supply the
 * transport commands, the two video output elements, their aspect ratios and whether each channel
 * has playable video. The base keeps five visibility properties that raise PropertyChanged through
 * ViewModelBase.Set; the two-up visibility starts collapsed and only the subclass switches it,
 * through invokeTwoUpMode and invokeOneUpMode. Dispose follows the standard pattern and hands the
 * work to the subclass's Dispose(bool).
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;

namespace TimeLinePlayerViewModelBaseClass
{
    /**
     * The levels passed to PLogUtil.PDatedLogWithLevel.
     */
    public static class logLevels
    {
        public const int ErrorRecoverable = 5;
    }

    /**
     * The base of the players: the commands and outputs a player window binds to, and the
     * visibility of the two video channels.
     */
    public abstract class TimeLinePlayerBase : ViewModelBase, IDisposable
    {
        private Visibility video1Visibility;
        private Visibility video1OverlayVisibility;
        private Visibility video2Visibility;
        private Visibility video2OverlayVisibility;
        /// <summary>
        /// The four channel visibilities start at Visible, the default value of the enum; only
        /// two-up mode starts Collapsed.
        /// </summary>
        private Visibility twoUpModeVisibility = Visibility.Collapsed;

        public abstract double channel1AspectRatio { get; }
        public abstract double channel2AspectRatio { get; }
        public abstract bool IsPlaying { get; }
        public abstract bool Video1HasPlayableVideo { get; set; }
        public abstract bool Video2HasPlayableVideo { get; set; }
        public abstract UIElement videoOutput1 { get; }
        public abstract UIElement videoOutput2 { get; }

        public abstract void signalUIConnected();
        public abstract void seekEnd();
        public abstract void playFaster();
        public abstract void playSlower();
        public abstract void playPause();
        public abstract void pause();
        public abstract void stop();
        public abstract void seekNextFrame();
        public abstract void seekPreviousFrame();

        public Visibility Video1Visibility
        {
            get { return video1Visibility; }
            // Set raises PropertyChanged only when the value changes, so writing the same
            // visibility twice notifies once.
            set { Set(ref video1Visibility, value); }
        }

        public Visibility Video1OverlayVisibility
        {
            get { return video1OverlayVisibility; }
            set { Set(ref video1OverlayVisibility, value); }
        }

        public Visibility Video2Visibility
        {
            get { return video2Visibility; }
            set { Set(ref video2Visibility, value); }
        }

        public Visibility Video2OverlayVisibility
        {
            get { return video2OverlayVisibility; }
            set { Set(ref video2OverlayVisibility, value); }
        }

        public Visibility TwoUpModeVisibility
        {
            get { return twoUpModeVisibility; }
            set { Set(ref twoUpModeVisibility, value); }
        }

        /// <summary>
        /// Protected, so only a player subclass can switch between one-up and two-up display.
        /// </summary>
        protected void invokeTwoUpMode()
        {
            TwoUpModeVisibility = Visibility.Visible;
        }

        protected void invokeOneUpMode()
        {
            TwoUpModeVisibility = Visibility.Collapsed;
        }

        public void Dispose()
        {
            // Dispose(true) marks a call from code rather than from a finalizer;
            // GC.SuppressFinalize then keeps the object off the finalizer queue.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}

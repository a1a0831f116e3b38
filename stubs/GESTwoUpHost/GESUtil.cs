// STAND-IN: this is not the real GESUtil of the GStreamer-based renderer. It only keeps the
// application's mute flag; no sound is muted.
namespace GESTwoUpHost
{
    public static class GESUtil
    {
        public static bool ApplicationMute { get; private set; }

        public static void SetApplicationMute(bool mute)
        {
            ApplicationMute = mute;
        }
    }
}

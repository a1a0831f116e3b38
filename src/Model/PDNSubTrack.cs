using System.Collections.ObjectModel;
using CMTimeManaged;
using WELSATROModel.Interfaces;

namespace WELSATROModel
{
    /**
     * A sub-track: the sub-clips of a media's source, back to back. Each sub-clip's Index is its
     * place in the sub-track.
     */
    public class PDNSubTrack : IPDNSubTrack
    {
        public PDNSubTrack(params PDNSubClip[] subClips)
        {
            for (int i = 0; i < subClips.Length; i++)
            {
                subClips[i].Index = i;
            }
            SubClips = new ReadOnlyCollection<IPDNSubClip>(subClips);
        }

        public ReadOnlyCollection<IPDNSubClip> SubClips { get; private set; }
    }

    public class PDNSubClip : IPDNSubClip
    {
        public PDNSubClip(string path, CMTime duration)
        {
            Path = path;
            Duration = duration;
        }

        public string Path { get; private set; }

        // Null without a proxy.
        public string ProxyPath { get; set; }

        public CMTime Duration { get; private set; }

        public int Index { get; internal set; }
    }
}

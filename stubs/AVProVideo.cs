// Stand-in for the AVPro Video plug-in: no decoding or drawing. A player reads the video's width and
// height from the file with TagLibSharp and keeps its playback state and time.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL }

        public bool m_AutoOpen = true;
        public string path;
        public string state = "stopped";
        public float timeMs;
        int width, height;

        public MediaPlayer Control => this;
        public MediaPlayer Info => this;

        public void OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            // A file that can't be opened leaves the player without a size, and the load goes on.
            try
            {
                using (var file = TagLib.File.Create(path))
                {
                    width = file.Properties.VideoWidth;
                    height = file.Properties.VideoHeight;
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
            this.path = path;
            state = autoPlay ? "playing" : "stopped";
        }

        public int GetVideoWidth() => width;
        public int GetVideoHeight() => height;
        public void Play() => state = "playing";
        public void Pause() => state = "paused";
        public void Stop() => state = "stopped";
        public void Seek(float timeMs) => this.timeMs = timeMs;
    }

    public class DisplayUGUI : Component
    {
        public MediaPlayer _mediaPlayer;
    }
}

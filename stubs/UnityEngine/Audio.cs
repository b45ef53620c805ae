/*
 * Stand-in for the Unity engine's audio and web request loader (UnityEngine,
 * UnityEngine.Networking). There is no audio device: a source keeps its clip and settings and
 * whether it plays. A clip request reads its file when sent and decodes it with NVorbis.
 */
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, OGGVORBIS }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip clip;

        public static AudioClip GetContent(UnityWebRequest request) => ((DownloadHandlerAudioClip)request.downloadHandler).clip;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        private const string FileScheme = "file:///";

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; }
        public DownloadHandler downloadHandler { get; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => false;

        // Only file URLs are served here; the audio handler decodes an Ogg Vorbis file.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                if (!url.StartsWith(FileScheme, StringComparison.Ordinal))
                {
                    throw new IOException("Cannot connect to destination host");
                }

                string path = Uri.UnescapeDataString(url.Substring(FileScheme.Length));
                if (!Path.IsPathRooted(path))
                {
                    path = "/" + path;
                }

                if (downloadHandler is DownloadHandlerAudioClip audio)
                {
                    using var reader = new NVorbis.VorbisReader(path);
                    audio.clip = new AudioClip
                    {
                        name = Path.GetFileNameWithoutExtension(path),
                        length = (float)reader.TotalTime.TotalSeconds,
                    };
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }

            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, new DownloadHandlerAudioClip());
    }
}

// Stand-in for Unity's web requests (UnityEngine.Networking), for file:// addresses only. Decoding
// audio is the engine's: a clip read from a file is a silent second named after the file.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A request finishes inside SendWebRequest, so the operation it returns is already done.
    /// GetAudioClip ignores the audio type, and Dispose frees nothing.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal readonly string url;
        internal AudioClip clip;

        internal UnityWebRequest(string url) { this.url = url; }

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (File.Exists(path))
            {
                clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), 44100, 1, 44100, false);
                result = Result.Success;
            }
            else
            {
                error = "Cannot read " + url;
                result = Result.ConnectionError;
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}

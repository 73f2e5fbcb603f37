/*
 * Loads sprites and audio clips from an "Assets" folder next to the plugin's assembly, and can
 * raise a clip's loudness in place. Sprites load synchronously from file bytes. Audio loads as a
 * coroutine through a file URI and passes the clip, or null on any failure, to a callback. Missing
 * files are logged as warnings instead of throwing.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace MyMonsterMod
{
    public static class AssetLoader
    {
        public static string GetPluginFolder()
        {
            // Uses the executing assembly's location, so asset paths follow wherever the DLL is
            // installed.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static Sprite LoadSprite(string fileName)
        {
            string path = Path.Combine(GetPluginFolder(), "Assets", fileName);

            if (!File.Exists(path))
            {
                Plugin.Log.LogWarning("Ransom: error: " + path);
                return null;
            }

            byte[] data = File.ReadAllBytes(path);
            // The 2x2 size is only a starting size; LoadImage resizes the texture to match the
            // decoded image.
            Texture2D tex = new Texture2D(2, 2);

            if (tex.LoadImage(data))
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            Plugin.Log.LogWarning("Ransom: error2: " + path);
            return null;
        }

        public static void AmplifyClip(AudioClip clip, float multiplier)
        {
            if (clip == null) return;
            // GetData fills interleaved samples, so the buffer needs samples times channels
            // entries; a stereo clip of 1000 samples needs 2000.
            float[] samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            for (int i = 0; i < samples.Length; i++)
                samples[i] = Mathf.Clamp(samples[i] * multiplier, -1f, 1f);
            clip.SetData(samples, 0);
        }

        /// <summary>
        /// Must be started with StartCoroutine. The callback receives null both when the file is
        /// missing and when the request fails, so callers must check for null.
        /// </summary>
        public static IEnumerator LoadAudioClip(string fileName, System.Action<AudioClip> onLoaded)
        {
            string path = Path.Combine(GetPluginFolder(), "Assets", fileName);

            if (!File.Exists(path))
            {
				Plugin.Log.LogWarning("Ransom: error3: " + path);
                onLoaded?.Invoke(null);
                yield break;
            }

            string uri = "file://" + path;
            using UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.MPEG);
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Plugin.Log.LogWarning("Ransom: error4: " + www.error);
                onLoaded?.Invoke(null);
                yield break;
            }

            AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
            onLoaded?.Invoke(clip);
        }
    }
}

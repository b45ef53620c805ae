/*
 * Loads the mod's sound effects once, in a fixed order, from .ogg files through Unity's web
 * request audio loader, and stores each clip in a static property. Play later sounds a clip on a
 * short-lived object of its own. A missing or unreadable file only logs a warning and leaves its
 * property null, or the Tesla idle list shorter; Play ignores a null clip.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace CydaFen
{
    // Audio clips for the map objects, loaded from the .ogg files next to the plugin
    internal static class Sounds
    {
        public static AudioClip PowderKegExplosion { get; private set; }
        public static AudioClip Portal { get; private set; }
        public static List<AudioClip> TeslaIdle { get; } = new List<AudioClip>();
        public static AudioClip TeslaElectrocute { get; private set; }

        public static IEnumerator LoadAll(string folder)
        {
            // Each Load is awaited in turn, so when both Tesla idle clips exist they land in the
            // list in file order.
            yield return Load(Path.Combine(folder, "PowderKegExplosion.ogg"), clip => PowderKegExplosion = clip);
            yield return Load(Path.Combine(folder, "Portal.ogg"), clip => Portal = clip);
            yield return Load(Path.Combine(folder, "Tesla_Idle.ogg"), clip => TeslaIdle.Add(clip));
            yield return Load(Path.Combine(folder, "Tesla_Idle_2.ogg"), clip => TeslaIdle.Add(clip));
            yield return Load(Path.Combine(folder, "Tesla_Electrocute.ogg"), clip => TeslaElectrocute = clip);
        }

        private static IEnumerator Load(string path, System.Action<AudioClip> done)
        {
            if (!File.Exists(path))
            {
                CydaFen.Log.LogWarning($"Sound not found: {path}");
                yield break;
            }

            // Backslashes become forward slashes so that a Windows path forms a valid file URL.
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file:///" + path.Replace('\\', '/'), AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    CydaFen.Log.LogWarning($"Could not load sound {path}: {request.error}");
                    yield break;
                }

                AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                clip.name = Path.GetFileNameWithoutExtension(path);
                done(clip);
            }
        }

        // Plays a clip at a world position on a standalone source, so it keeps going
        // when the object that triggered it is deleted or recycled
        public static void Play(AudioClip clip, Vector2 position, float volume = 1f, float pitchVariation = 0.08f)
        {
            if (clip == null)
            {
                return;
            }

            GameObject holder = new GameObject("Sound " + clip.name) { transform = { position = position } };
            AudioSource source = holder.AddComponent<AudioSource>();
            source.clip = clip;
            // A spatial blend of 0 makes the sound 2D, so its position does not change how loud it
            // is.
            source.spatialBlend = 0f;
            source.volume = Mathf.Clamp01(volume * Optionshandler.vol_Master * Optionshandler.vol_Sfx);
            source.pitch = 1f + Random.Range(-pitchVariation, pitchVariation);
            source.Play();
            // The lifetime covers the clip at the chosen pitch plus a 0.1 s margin. For example, a
            // 2 s clip at pitch 1.08 is removed after about 1.95 s. The 0.1 pitch floor keeps this
            // delay bounded.
            Object.Destroy(holder, clip.length / Mathf.Max(0.1f, source.pitch) + 0.1f);
        }
    }
}

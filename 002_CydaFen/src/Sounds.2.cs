/*
 * Loads the mod's Ogg Vorbis clips from disk in a coroutine and plays one-shot sounds. LoadAll
 * yields each file's loader in turn and stores the result in a static property. Play spawns a
 * temporary AudioSource that destroys itself once the clip ends.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace CydaFen
{
    // A missing file logs a warning and the plugin still loads.
    internal static class Sounds
    {
        public static AudioClip PowderKegExplosion { get; private set; }

        public static IEnumerator LoadAll(string folder)
        {
            // Unity runs the yielded enumerator to completion before LoadAll continues.
            yield return Load(Path.Combine(folder, "PowderKegExplosion.ogg"), c => PowderKegExplosion = c);
        }

        private static IEnumerator Load(string path, System.Action<AudioClip> done)
        {
            if (!File.Exists(path))
            {
                CydaFen.Log.LogWarning($"Sound not found: {path}");
                yield break;
            }
            // Builds a file URL with forward slashes. The using block disposes the request when
            // loading ends, on both success and error.
            using (var request = UnityWebRequestMultimedia.GetAudioClip("file:///" + path.Replace('\\', '/'), AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    CydaFen.Log.LogWarning($"Could not load sound {path}: {request.error}");
                    yield break;
                }
                var clip = DownloadHandlerAudioClip.GetContent(request);
                clip.name = Path.GetFileNameWithoutExtension(path);
                // Runs only on success. On failure PowderKegExplosion stays null, and Play then
                // does nothing.
                done(clip);
            }
        }

        public static void Play(AudioClip clip, Vector2 position, float volume = 1f, float pitchVariation = 0.08f)
        {
            if (clip == null) return;
            var go = new GameObject("Sound " + clip.name);
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            // A spatialBlend of 0 plays the sound fully 2D, so the position does not change its
            // loudness.
            source.spatialBlend = 0f;
            // Scales by the game's master and effects volume settings and keeps the result between
            // 0 and 1.
            source.volume = Mathf.Clamp01(volume
                * global::Optionshandler.vol_Master
                * global::Optionshandler.vol_Sfx);
            // Random pitch within ±pitchVariation, which is ±0.08 by default.
            source.pitch = 1f + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
            source.Play();
            // A higher pitch plays faster. A 2 s clip at pitch 1.08 lasts about 1.85 s, so the
            // object goes after about 1.95 s.
            Object.Destroy(go, clip.length / Mathf.Max(0.1f, source.pitch) + 0.1f);
        }
    }
}

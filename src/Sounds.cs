using UnityEngine;

namespace Traqueur
{
    /// <summary>The hunter's sounds, filled by PrefabBuilder. A null one stays silent.</summary>
    internal static class Sounds
    {
        internal static Snd Click, Screech, Bite, Sniff, Step, Land, Hiss, Hurt, Death, Stun;
    }

    /// <summary>A sound: its clips and how loud and how high they play.</summary>
    internal class Snd
    {
        string name;
        float volume, pitch, pitchRandom;
        AudioClip[] clips;

        /// <summary>Loads each clip from the embedded Traqueur.sounds.CLIP.wav; a missing one throws.</summary>
        internal static Snd Make(string name, float volume, float pitch, float pitchRandom, string[] clips)
        {
            var snd = new Snd { name = name, volume = volume, pitch = pitch, pitchRandom = pitchRandom };
            snd.clips = new AudioClip[clips.Length];
            for (int i = 0; i < clips.Length; i++)
                snd.clips[i] = Wav(clips[i], Resource.Embedded("Traqueur.sounds." + clips[i] + ".wav"));
            return snd;
        }

        /// <summary>
        /// Plays one of the clips, picked at random, as a one-shot 3D source at the point. Volume
        /// and pitch scale the sound's own.
        /// </summary>
        internal static void Play(Snd snd, Vector3 at, float volume, float pitch)
        {
            if (snd == null) return;
            AudioClip clip = snd.clips[Random.Range(0, snd.clips.Length)];
            var go = new GameObject("Traqueur " + snd.name);
            go.transform.position = at;
            AudioSource src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.volume = snd.volume * volume;
            float p = snd.pitch * pitch * (1f + Random.Range(-snd.pitchRandom, snd.pitchRandom));
            src.pitch = p;
            src.spatialBlend = 1f;
            src.Play();
            // Gone once the clip has played at that pitch.
            Object.Destroy(go, clip.length / Mathf.Max(0.01f, p) + 0.1f);
        }

        /// <summary>A clip from a RIFF WAV file holding 16-bit PCM samples.</summary>
        static AudioClip Wav(string name, byte[] b)
        {
            int channels = 0, frequency = 0;
            int dataAt = -1, dataSize = 0;
            int at = 12;
            while (at + 8 <= b.Length)
            {
                string id = Tag(b, at);
                int size = System.BitConverter.ToInt32(b, at + 4);
                int body = at + 8;
                if (id == "fmt ")
                {
                    channels = System.BitConverter.ToUInt16(b, body + 2);
                    frequency = System.BitConverter.ToInt32(b, body + 4);
                }
                else if (id == "data")
                {
                    dataAt = body;
                    dataSize = size;
                }
                at = body + size + (size & 1); // chunks are padded to an even length
            }
            int frames = dataSize / 2 / channels;
            var samples = new float[frames * channels];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = System.BitConverter.ToInt16(b, dataAt + 2 * i) / 32768f;
            AudioClip clip = AudioClip.Create(name, frames, channels, frequency, false);
            clip.SetData(samples, 0);
            return clip;
        }

        static string Tag(byte[] b, int at)
        {
            return System.Text.Encoding.ASCII.GetString(b, at, 4);
        }
    }
}

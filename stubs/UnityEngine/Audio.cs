// Stand-in for the engine's AudioSource, AudioClip and AudioListener (plain state: nothing is heard).
using System;

namespace UnityEngine
{
    /// <summary>A clip with a name and a length; the host makes blank ones with the public constructor.</summary>
    public sealed class AudioClip : Object
    {
        public AudioClip(string name, float length) { objectName = name; this.length = length; }
        public float length { get; private set; }
    }

    /// <summary>Plays by the clock: time runs on in real time times |pitch| and ends after the clip unless looping.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1f;
        bool playing;
        float position, pitchValue = 1f;
        double last;

        public float pitch { get { return pitchValue; } set { Advance(); pitchValue = value; } }
        public bool isPlaying { get { Advance(); return playing; } }

        void Advance()
        {
            double now = Engine.realTime;
            if (playing)
            {
                position += (float)(now - last) * Math.Abs(pitchValue);
                float length = clip != null ? clip.length : 0f;
                if (position >= length)
                {
                    if (loop && length > 0f) position %= length;
                    else { playing = false; position = 0f; }
                }
            }
            last = now;
        }

        public void Play()
        {
            Advance();
            position = 0f;
            playing = true;
        }
        public void Stop() { Advance(); playing = false; position = 0f; }
    }

    public sealed class AudioListener : Behaviour { }
}

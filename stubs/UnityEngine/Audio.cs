// Stand-in for Unity's AudioSource and AudioClip: a source keeps its settings and knows, from the clip
// lengths and Time.time, whether it is playing; nothing is heard.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // A placeholder clip (Resources.Load of missing art) is silent and lasts 0 s, so it never keeps a source busy.
        public float length { get; internal set; }

        internal AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float panStereo;

        private float mPlayEnd = float.NegativeInfinity;
        private bool mPaused;
        private float mPausedRemaining;

        public bool isPlaying { get { return !mPaused && Time.time < mPlayEnd; } }

        public void Play()
        {
            if (clip == null) return;
            mPlayEnd = loop ? float.PositiveInfinity : Time.time + clip.length;
            mPaused = false;
        }

        // One-shots overlap what is playing; on a paused source they wait for UnPause.
        public void PlayOneShot(AudioClip shot)
        {
            if (shot == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (mPaused) mPausedRemaining = Math.Max(mPausedRemaining, shot.length);
            else mPlayEnd = Math.Max(mPlayEnd, Time.time + shot.length);
        }

        public void Stop()
        {
            mPlayEnd = float.NegativeInfinity;
            mPaused = false;
            mPausedRemaining = 0f;
        }

        public void Pause()
        {
            if (mPaused) return;
            mPausedRemaining = Math.Max(0f, mPlayEnd - Time.time);
            mPaused = true;
        }

        public void UnPause()
        {
            if (!mPaused) return;
            mPlayEnd = mPausedRemaining > 0f ? Time.time + mPausedRemaining : float.NegativeInfinity;
            mPaused = false;
        }
    }
}

// Stands in for the Unity 4 engine's built-in components: Renderer, Camera, Collider/BoxCollider,
// ParticleSystem, Animation (plays a clip for its length in game time, calling its animation events) and audio (AudioSource flags, game-time dspTime).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];

        public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; } }
        // Unity gives this renderer its own copies the first time .materials is read.
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                    if (m_materials[i] != null && !m_materials[i].name.EndsWith(" (Instance)"))
                    {
                        Material copy = new Material(m_materials[i]);
                        copy.name = m_materials[i].name + " (Instance)";
                        m_materials[i] = copy;
                    }
                return (Material[])m_materials.Clone();
            }
            set { sharedMaterials = value; }
        }
        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; }
        }
    }

    public sealed class Camera : Behaviour
    {
        public float depth;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask = -1;

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
    }

    public class Collider : Component
    {
        /// <summary>
        /// A plain field in this stub, so switching it off changes nothing else, whereas in Unity a
        /// disabled collider takes no part in collisions.
        /// </summary>
        public bool enabled = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    public sealed class ParticleSystem : Component
    {
        public bool enableEmission = true;
    }

    // ---- animation: a clip "plays" for its length in game time, then stops
    public sealed class AnimationState
    {
        internal Animation m_owner;
        internal float m_startTime = -1f;
        internal bool m_playing;
        internal float m_eventTime = -1f;   // clip time up to which its events have been called
        public AnimationClip clip;
        public string name;
        public float speed = 1f;
        public float weight;
        public bool enabled;
        public WrapMode wrapMode;

        public float length { get { return clip != null ? clip.length : 0f; } }
        internal bool playing
        {
            get
            {
                if (!m_playing) return false;
                if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || (clip != null && (clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong))) return true;
                // A zero or negative speed ends the clip at once here, whereas Unity plays a clip
                // backwards at a negative speed.
                if (speed <= 0f || Time.time - m_startTime >= length / speed) { m_playing = false; enabled = false; }
                return m_playing;
            }
        }
        public float time
        {
            // Clamped to the clip length even for a looping clip, and 0 once stopped, whereas in
            // Unity a looping state's time keeps growing past the length.
            get { return m_playing ? Mathf.Min((Time.time - m_startTime) * speed, length) : 0f; }
            set { m_startTime = Time.time - (speed != 0f ? value / speed : 0f); }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();
        public AnimationClip clip;
        public bool playAutomatically = true;

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in m_states) if (s.name == name) return s;
                return null;
            }
        }

        public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }
        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            AnimationState s = new AnimationState();
            s.m_owner = this; s.clip = clip; s.name = newName;
            m_states.Add(s);
        }
        public void RemoveClip(string clipName)
        {
            m_states.RemoveAll(s => s.name == clipName);
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_states) if (s.playing) return true;
                return false;
            }
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in m_states) { s.m_playing = false; s.enabled = false; }
            state.m_playing = true; state.enabled = true; state.weight = 1f;
            state.m_startTime = Time.time;
            state.m_eventTime = -1f;
            if (!s_animating.Contains(this)) s_animating.Add(this);
            return true;
        }

        // ---- animation events: once a frame, after the scripts' Update, each playing clip calls the events it has
        // reached (an event at the clip's end too) on its object, as Unity does when it evaluates the animations.
        static readonly List<Animation> s_animating = new List<Animation>();

        internal static void FireEvents()
        {
            foreach (Animation a in s_animating.ToArray())
            {
                if (Object.IsNull(a)) { s_animating.Remove(a); continue; }
                if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
                bool stillPlaying = false;
                foreach (AnimationState s in a.m_states.ToArray())
                {
                    if (!s.m_playing) continue;
                    float from = s.m_eventTime;
                    float to = Mathf.Min((Time.time - s.m_startTime) * s.speed, s.length);
                    s.m_eventTime = to;
                    if (s.clip != null)
                    {
                        foreach (AnimationEvent e in s.clip.events)
                        {
                            if (e.time <= from || e.time > to) continue;
                            // an event that played a clip again or another clip, or switched the object off, ends these
                            if (!s.m_playing || s.m_eventTime != to || Object.IsNull(a) || !a.gameObject.activeInHierarchy) break;
                            EngineHost.SendAnimationEvent(a.gameObject, e);
                        }
                    }
                    if (s.playing) stillPlaying = true;
                }
                if (!stillPlaying && !Object.IsNull(a) && !a.isPlaying) s_animating.Remove(a);
            }
        }

        internal static void ResetAll() { s_animating.Clear(); }

        public IEnumerator GetEnumerator() { return m_states.ToArray().GetEnumerator(); }
    }

    // ---- audio: nothing is heard; sources keep their flags and a play clock in game time
    public static class AudioSettings
    {
        /// <summary>
        /// Follows Time.time, so it halts when the time scale is zero, unlike Unity's audio clock,
        /// which keeps running whatever Time.timeScale is.
        /// </summary>
        public static double dspTime { get { return Time.time; } }
    }

    public sealed class AudioSource : Behaviour
    {
        double m_playStart = -1.0, m_endTime = double.MaxValue;
        float m_pausedAt;
        bool m_playing, m_paused;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused) return false;
                double now = AudioSettings.dspTime;
                if (now < m_playStart) return true;   // scheduled
                if (now >= m_endTime || (!loop && (clip == null || now - m_playStart >= clip.length / Math.Max(pitch, 0.0001f)))) m_playing = false;
                return m_playing;
            }
        }

        public float time
        {
            get
            {
                if (m_paused) return m_pausedAt;
                if (!m_playing || clip == null) return 0f;
                float t = (float)Math.Max(0.0, AudioSettings.dspTime - m_playStart) * pitch;
                return loop && clip.length > 0f ? t % clip.length : Math.Min(t, clip.length);
            }
            set { m_playStart = AudioSettings.dspTime - value / Math.Max(pitch, 0.0001f); if (m_paused) m_pausedAt = value; }
        }
        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        public void Play()
        {
            if (m_paused) { m_playStart = AudioSettings.dspTime - m_pausedAt / Math.Max(pitch, 0.0001f); m_paused = false; return; }
            PlayScheduled(AudioSettings.dspTime);
        }
        public void PlayScheduled(double time)
        {
            m_playStart = time; m_endTime = double.MaxValue;
            m_playing = true; m_paused = false;
        }
        public void SetScheduledEndTime(double time) { m_endTime = time; }
        public void Pause()
        {
            if (!m_playing || m_paused) return;
            m_pausedAt = time; m_paused = true;
        }
        public void Stop() { m_playing = false; m_paused = false; }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}

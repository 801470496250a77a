/*
 * Plays sound effects and music through a pool of AudioSource objects created at startup. Play
 * takes the first idle pooled source and routes it to the mixer group paired with the requested
 * channel. It drops a clip whose name was played less than 0.15 seconds earlier. Music is held on
 * one pooled source kept in m_musicSource: PlayMusic picks a clip list and starts a coroutine that
 * fades the current music down, swaps the clip, and fades back up at one volume unit per second.
 * The master mixer's exposed volume is switched between full and silent to turn all sound on or
 * off.
 */
namespace Audio
{
    using System.Collections.Generic;
    using UnityEngine;

    public class AudioManager : BehaviourSingleton<AudioManager>
    {
        /// <summary>
        /// Each channel must appear in m_mixerChannels with its mixer group at the same index in
        /// m_mixerGroups, and it also picks the source priority.
        /// </summary>
        public enum Channel
        {
            UI,
            Music,
            SoundEffectsGeneric,
            SoundEffectsShoot,
            SoundEffectsImpact,
            SoundEffectsLaser,
            SoundEffectsExplosion
        }

        public enum Music
        {
            Menu,
            Battle,
            BattleVictory,
            BattleDefeat
        }

        /// <summary>
        /// Real-time seconds during which a repeat request for a clip with the same name is
        /// dropped.
        /// </summary>
        private const float MIN_CLIP_PLAY_TIME_FROM_LAST = 0.15f;
        [SerializeField] private UnityEngine.Audio.AudioMixer m_masterMixer = null;
        [SerializeField] private int m_sourceCount = 40;
        /// <summary>
        /// Awake adds the created sources to this list; any sources already assigned in the
        /// inspector join the pool too.
        /// </summary>
        [SerializeField] private List<AudioSource> m_sources = new List<AudioSource>();
        [SerializeField] private List<Channel> m_mixerChannels = new List<Channel>();
        [SerializeField] private List<UnityEngine.Audio.AudioMixerGroup> m_mixerGroups = new List<UnityEngine.Audio.AudioMixerGroup>();
        [SerializeField] private AudioSource m_sourcePrefab = null;
        private AudioSource m_musicSource;
        [SerializeField] private List<AudioClip> m_musicMenu = null;
        [SerializeField] private List<AudioClip> m_musicBattle = null;
        [SerializeField] private List<AudioClip> m_musicVictory = null;
        [SerializeField] private List<AudioClip> m_musicDefeat = null;
        [SerializeField] private string m_menuMusicName = null;
        [SerializeField] private string m_battleMusicName = null;
        [SerializeField] private string m_victoryMusicName = null;
        [SerializeField] private string m_defeatMusicName = null;
        /// <summary>
        /// Starts as Battle, so a first PlayMusic(Battle) call without force returns early and
        /// plays nothing.
        /// </summary>
        private Music m_currentMusic = Music.Battle;
        private Music m_lastMusicType;
        /// <summary>
        /// Maps a clip name to the real time before which that name may not play again.
        /// </summary>
        private Dictionary<string, float> m_clipPlayTimes = new Dictionary<string, float>();
        private float m_debugLogTimer;
        private int m_debugCounter;

        protected override void Awake()
        {
            base.Awake();

            // Creates m_sourceCount copies of the prefab as children of the manager, so the pool
            // exists before any Play call.
            for (int i = 0; i < m_sourceCount; ++i)
            {
                AudioSource source = Instantiate(m_sourcePrefab);
                source.transform.SetParent(transform);
                m_sources.Add(source);
            }

            SetSoundEnabled(Settings.Instance.soundEnabled);
        }

        public void StopMusic()
        {
            if (m_musicSource != null)
            {
                StartCoroutine(FadeMusicOut(m_musicSource));
            }
        }

        public void PlayMusic(Music music, bool force = false, bool loop = true)
        {
            // Recorded before the repeat check, so StartMusicPlayback replays the latest request
            // even when that request was skipped.
            m_lastMusicType = music;

            if (music == m_currentMusic && force == false)
            {
                return;
            }

            m_currentMusic = music;

            var clips = new List<AudioClip>();

            switch (music)
            {
                case Music.Menu:
                    clips = m_musicMenu;
                    break;

                case Music.Battle:
                    clips = m_musicBattle;
                    break;

                case Music.BattleVictory:
                    clips = m_musicVictory;
                    break;

                case Music.BattleDefeat:
                    clips = m_musicDefeat;
                    break;
            }

            StartCoroutine(FadeMusicIn(clips, loop));
        }

        private System.Collections.IEnumerator FadeMusicIn(List<AudioClip> clips, bool loop)
        {
            if (m_musicSource != null)
            {
                // Lowers the current music by Time.deltaTime each frame, which takes about one
                // second from full volume, before the clip is swapped.
                while (m_musicSource.volume > 0.0f)
                {
                    m_musicSource.volume -= Time.deltaTime;
                    yield return null;
                }
            }

            if (m_musicSource != null)
            {
                m_musicSource.clip = clips[Random.Range(0, clips.Count)];
                m_musicSource.Play();
                m_musicSource.volume = 0.0f;
                m_musicSource.loop = loop;
            }

            // With no music source yet, this asks the pool every frame until Play returns one.
            // Play returns null when no source is idle or the name is throttled. Play sets loop
            // false and volume 1, so both are overridden here.
            while (m_musicSource == null)
            {
                m_musicSource = this.Play(Channel.Music, clips, 0.0f);
                if (m_musicSource != null)
                {
                    m_musicSource.priority = GetChannelPriority(Channel.Music);
                    m_musicSource.volume = 0.0f;
                    m_musicSource.loop = loop;
                }
                yield return null;
            }

            // Raises the volume by Time.deltaTime each frame and stops once it reaches 1, which
            // takes about 60 frames at 60 frames per second.
            while (true)
            {
                m_musicSource.volume += Time.deltaTime;

                if (m_musicSource.volume >= 1.0f)
                {
                    break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Unity treats 0 as the highest AudioSource priority and 256 as the lowest. Music and UI
        /// are therefore the last to be cut when voices run short, and impacts the first.
        /// </summary>
        private int GetChannelPriority(Channel channel)
        {
            switch (channel)
            {
                case Channel.Music:
                    return 0;

                case Channel.UI:
                    return 0;

                case Channel.SoundEffectsExplosion:
                    return 128;

                case Channel.SoundEffectsImpact:
                    return 255;

                default:
                    return 128;
            }
        }

        private System.Collections.IEnumerator FadeMusicOut(AudioSource source)
        {
            while (true)
            {
                source.volume -= Time.deltaTime;

                if (source.volume <= 0.0f)
                {
                    source.Stop();
                    break;
                }

                yield return null;
            }
        }

        public AudioSource Play(Channel channel, AudioClip clip, float pitchChange = 0.0f)
        {
            if (clip == null)
            {
                m_debugCounter++;

                // Null clips are counted and reported at most once every 5 real seconds, with the
                // count since the last warning.
                if (m_debugLogTimer < Time.realtimeSinceStartup)
                {
                    DebugWrapper.LogWarning("No audio sent to audiomanager x " + m_debugCounter);
                    m_debugLogTimer = Time.realtimeSinceStartup + 5.0f;
                    m_debugCounter = 0;
                }

                return null;
            }
            else
            {
                if (m_clipPlayTimes.ContainsKey(clip.name))
                {
                    if (m_clipPlayTimes[clip.name] > Time.realtimeSinceStartup)
                    {
                        return null;
                    }
                }

                // The window starts here, before a free source is found, so a request that gets no
                // source still blocks the name for 0.15 s. Example: a play at t=10.00 stores
                // 10.15. A request at 10.10 returns null, and one at 10.20 plays and stores 10.35.
                if (m_clipPlayTimes.ContainsKey(clip.name) == false)
                {
                    m_clipPlayTimes.Add(clip.name, Time.realtimeSinceStartup + MIN_CLIP_PLAY_TIME_FROM_LAST);
                }
                else
                {
                    m_clipPlayTimes[clip.name] = Time.realtimeSinceStartup + MIN_CLIP_PLAY_TIME_FROM_LAST;
                }
            }

            // Scans in list order and takes the first idle source; when every source is playing,
            // the method returns null.
            foreach (var source in m_sources)
            {
                if (source.isPlaying == false)
                {
                    source.clip = clip;
                    // IndexOf returns -1 for a channel missing from m_mixerChannels, and that
                    // index throws.
                    source.outputAudioMixerGroup = m_mixerGroups[m_mixerChannels.IndexOf(channel)];
                    source.Play();
                    source.name = "Playing: " + clip.name;
                    source.loop = false;
                    source.volume = 1.0f;
                    source.pitch = 1.0f + pitchChange;
                    source.priority = GetChannelPriority(channel);

                    return source;
                }
            }

            return null;
        }

        public AudioSource Play(Channel channel, List<AudioClip> clips, float pitchChange = 0.0f)
        {
            // An empty list yields null without touching the throttle or the null-clip counter.
            if (clips.Count > 0)
            {
                return this.Play(channel, clips[Random.Range(0, clips.Count)], pitchChange);
            }

            return null;
        }

        internal void StartMusicPlayback()
        {
            PlayMusic(m_lastMusicType, true, true);
        }

        internal void StopMusicPlayback()
        {
            if (m_musicSource != null)
            {
                if (m_musicSource.isPlaying)
                {
                    m_musicSource.Stop();
                    // Clearing the reference makes the next FadeMusicIn take a new source from the
                    // pool, and the stopped source becomes idle for Play to reuse.
                    m_musicSource = null;
                }
            }
        }

        internal void SetSoundEnabled(bool soundEnabled)
        {
            // 0 dB leaves the master level unchanged and -80 dB effectively silences it.
            m_masterMixer.SetFloat("masterVolume", soundEnabled ? 0.0f : -80.0f);
        }
    }
}

/*
 * Plays the game's looping music and ambience and its one-shot effects, picking effects from
 * events raised by a game session and by the world that session supplies. OnEnable subscribes to
 * the session and binds its current world, and each later WorldReady rebinds, with Unbind first
 * detaching every handler from the previous world. Every effect goes through Play, which throttles
 * UI sounds and plays the first matching clip from the serialized table. The three channel volumes
 * live in PlayerPrefs and are pushed onto the sources by ApplyVolumes.
 */
using System;
using FixOS.Data;
using FixOS.Runtime;
using UnityEngine;

namespace FixOS.Audio
{
    public class GameAudio : MonoBehaviour
    {
        /// <summary>
        /// Inspector-editable pair of a sound type and its clip. Several entries may share a type,
        /// but Play uses only the first one whose clip is set.
        /// </summary>
        [Serializable]
        private class SoundEntry
        {
            [SerializeField] private SoundType _type;
            [SerializeField] private AudioClip _clip;

            public SoundType Type => _type;
            public AudioClip Clip => _clip;
        }

        [SerializeField] private GameSession _gameSession;
        [SerializeField] private AudioSource _musicSource;
        [SerializeField] private AudioSource _effectsSource;
        [SerializeField] private AudioSource _ambienceSource;
        [SerializeField] private AudioClip _music;
        [SerializeField] private AudioClip _ambience;
        [SerializeField] private SoundEntry[] _sounds;
        private GameWorld _world;
        /// <summary>
        /// Unscaled time of the last click or hover that passed the throttle. Starting at -1 lets
        /// the first one through even at time zero, since 0 - (-1) = 1 exceeds the 0.08 second gap.
        /// </summary>
        private float _lastUiSound = -1f;
        /// <summary>
        /// Each read goes to PlayerPrefs and falls back to 0.35, 0.45 and 0.15 until a setter has
        /// stored a value.
        /// </summary>
        public float MusicVolume => PlayerPrefs.GetFloat("FixOS.MusicVolume", 0.35f);
        public float EffectsVolume => PlayerPrefs.GetFloat("FixOS.EffectsVolume", 0.45f);
        public float AmbienceVolume => PlayerPrefs.GetFloat("FixOS.AmbienceVolume", 0.15f);

        private void OnEnable()
        {
            if (_gameSession != null)
            {
                _gameSession.WorldReady += Bind;
                _gameSession.ActionFeedback += OnFeedback;
                // Binds the world the session already holds. If it is null, Bind only unbinds.
                Bind(_gameSession.World);
            }

            ApplyVolumes();
        }

        private void Start()
        {
            // The loops start once here. A missing source or clip leaves that channel silent.
            StartLoop(_musicSource, _music);
            StartLoop(_ambienceSource, _ambience);
            Play(SoundType.Boot);
        }

        private static void StartLoop(AudioSource source, AudioClip clip)
        {
            if (source == null || clip == null)
            {
                return;
            }

            source.clip = clip;
            source.loop = true;
            source.Play();
        }

        private void Bind(GameWorld world)
        {
            // Detaches the old world first, so repeated WorldReady events and the direct call in
            // OnEnable do not stack subscriptions.
            Unbind();
            _world = world;
            if (_world == null)
            {
                return;
            }

            _world.OrderAccepted += OnAccepted;
            _world.OrderSettled += OnSettled;
            _world.ScanCompleted += OnScanCompleted;
            _world.NoticeRaised += OnNotice;
            _world.SoundRequested += Play;
        }

        private void OnAccepted(OrderRuntime order)
        {
            Play(SoundType.OrderAccepted);
        }

        private void OnSettled(OrderRuntime order)
        {
            // Any settled status other than Completed counts as a failure and plays Error.
            Play(order.Status == OrderStatus.Completed ? SoundType.Success : SoundType.Error);
        }

        private void OnScanCompleted(OrderRuntime order, string fileId)
        {
            Play(SoundType.ScanComplete);
        }

        private void OnNotice(GameNotice notice)
        {
            // Notices with this exact title make no sound at all.
            if (notice.Title == "Файл проверен")
            {
                return;
            }

            // Info picks Message or Notification by title. Warning plays Warning when tied to an
            // order and Error otherwise. Error plays SecurityAlert only when the notice has no
            // order id, so order-bound errors stay silent here.
            if (notice.Type == NoticeType.Info)
            {
                Play(notice.Title == "Новый заказ" ? SoundType.Message : SoundType.Notification);
            }
            else if (notice.Type == NoticeType.Warning)
            {
                Play(string.IsNullOrEmpty(notice.OrderId) ? SoundType.Error : SoundType.Warning);
            }
            else if (notice.Type == NoticeType.Error && string.IsNullOrEmpty(notice.OrderId))
            {
                Play(SoundType.SecurityAlert);
            }
        }

        private void OnFeedback(bool success, string message)
        {
            // A refusal without a message is no mistake (a view asked on a view switch), so it is
            // silent, as NotificationView shows no card for it.
            if (!success && !string.IsNullOrEmpty(message))
            {
                Play(SoundType.Error);
            }
        }

        /// <summary>
        /// The integer is cast without a range check, so a number that has no entry in the table
        /// plays nothing.
        /// </summary>
        public void Play(int sound)
        {
            Play((SoundType)sound);
        }

        public void Play(SoundType sound)
        {
            if (_effectsSource == null || _sounds == null)
            {
                return;
            }

            // Click and hover share one throttle: either one is dropped within 0.08 s of the last.
            // For example, a hover at 10.00 s followed by a click at 10.05 s makes the click
            // silent. Unscaled time keeps the throttle working while the time scale is 0.
            var uiSound = sound == SoundType.Click || sound == SoundType.Hover;
            if (uiSound && Time.unscaledTime - _lastUiSound < 0.08f)
            {
                return;
            }

            if (uiSound)
            {
                // The stamp is taken before the clip lookup, so a click with no clip still holds
                // back the next 0.08 s.
                _lastUiSound = Time.unscaledTime;
            }

            foreach (var entry in _sounds)
            {
                if (entry != null && entry.Type == sound && entry.Clip != null)
                {
                    // This gain multiplies the source volume: 0.16 for hover, 0.45 for click, and
                    // 0.8 for everything else. At the default effects volume of 0.45, a click
                    // plays at about 0.2.
                    var volume = sound == SoundType.Hover ? 0.16f : (sound == SoundType.Click ? 0.45f : 0.8f);
                    _effectsSource.PlayOneShot(entry.Clip, volume);
                    return;
                }
            }
        }

        /// <summary>
        /// Each setter clamps the value to 0..1, stores it and reapplies all three volumes, so 1.3
        /// is stored as 1. Values are written to disk in OnDisable.
        /// </summary>
        public void SetMusicVolume(float value)
        {
            PlayerPrefs.SetFloat("FixOS.MusicVolume", Mathf.Clamp01(value));
            ApplyVolumes();
        }

        public void SetEffectsVolume(float value)
        {
            PlayerPrefs.SetFloat("FixOS.EffectsVolume", Mathf.Clamp01(value));
            ApplyVolumes();
        }

        public void SetAmbienceVolume(float value)
        {
            PlayerPrefs.SetFloat("FixOS.AmbienceVolume", Mathf.Clamp01(value));
            ApplyVolumes();
        }

        private void ApplyVolumes()
        {
            if (_musicSource != null)
            {
                _musicSource.volume = MusicVolume;
            }

            if (_effectsSource != null)
            {
                _effectsSource.volume = EffectsVolume;
            }

            if (_ambienceSource != null)
            {
                _ambienceSource.volume = AmbienceVolume;
            }
        }

        /// <summary>
        /// Clearing _world at the end makes a second call do nothing.
        /// </summary>
        private void Unbind()
        {
            if (_world == null)
            {
                return;
            }

            _world.OrderAccepted -= OnAccepted;
            _world.OrderSettled -= OnSettled;
            _world.ScanCompleted -= OnScanCompleted;
            _world.NoticeRaised -= OnNotice;
            _world.SoundRequested -= Play;
            _world = null;
        }

        /// <summary>
        /// Drops the session subscriptions before the world ones, then saves PlayerPrefs so volume
        /// changes persist.
        /// </summary>
        private void OnDisable()
        {
            if (_gameSession != null)
            {
                _gameSession.WorldReady -= Bind;
                _gameSession.ActionFeedback -= OnFeedback;
            }

            Unbind();
            PlayerPrefs.Save();
        }
    }
}

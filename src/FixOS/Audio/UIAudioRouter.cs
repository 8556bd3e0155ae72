/*
 * Gives UI elements beneath it a shared reference to a GameAudio.
 */
using UnityEngine;

namespace FixOS.Audio
{
    public class UIAudioRouter : MonoBehaviour
    {
        [SerializeField] private GameAudio _gameAudio;
        public GameAudio Audio => _gameAudio;
    }
}

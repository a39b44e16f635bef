/*
 * Plays one clip from _sfxClips, chosen by index, through a single AudioSource. The static PlaySfx
 * uses the instance from the latest Awake, and an index outside the list throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Managers
{
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager _instance;

        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private List<AudioClip> _sfxClips = new();

        private void Awake()
        {
            _instance = this;
        }

        public static void PlaySfx(int index)
        {
            _instance._audioSource.PlayOneShot(_instance._sfxClips[index]);
        }
    }
}

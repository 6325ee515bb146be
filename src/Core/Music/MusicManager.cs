/*
 * Plays looping background music on two AudioSource channels, a main track and a mood track, and
 * crossfades between them. Play starts the main channel, PlayMood and PlayMainAgain run coroutines
 * that move the two volumes in opposite directions once per fixed update, and FadeOut lowers both
 * to zero and then stops them. The isPlayingMood flag records which channel should be audible.
 * ApplySettings reads that flag together with the user's music setting to snap both volumes to
 * their final values. Every fade step clamps volumes between 0 and Constants.MUSIC_VOLUME.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;

namespace Core.Music
{
    public class MusicManager : MonoBehaviour
    {
        public bool verbose = false;

        [Range(0, 1)] public AudioSource audioChannelMain, audioChannelMood;

        /// <summary>
        /// Which channel ApplySettings makes audible: true from the start of a mood fade-in, false
        /// after Play, PlayMainAgain or Stop.
        /// </summary>
        private bool isPlayingMood = false;

        public void Play(AudioClip c)
        {
            if (c == null)
                return;

            // Clips are compared by name, so a request for the track already on the main channel
            // is ignored. The mood state is left as it is, even when the mood channel is the one
            // playing.
            if (audioChannelMain != null && audioChannelMain.clip != null && c.name == audioChannelMain.clip.name)
            {
                return;
            }

            audioChannelMain.clip = c;
            // The channel starts silent, then ApplySettings below sets the main volume straight to
            // Constants.MUSIC_VOLUME if music is enabled, with no fade.
            audioChannelMain.volume = 0;
            audioChannelMain.loop = true;
            audioChannelMain.Play();
            isPlayingMood = false;

            ApplySettings();

            if (App.verbose)
            {
                Debug.LogFormat("<b>Global - MusicManager</b>\nLoad {1}", name, c.name);
            }
        }

        public void PlayMood(AudioClip c)
        {
            StartCoroutine(iPlayMood(c));
        }

        public void FadeOut(float speed = 0.025f)
        {
            StartCoroutine(iFadeOut(speed));
        }

        /// <summary>
        /// Play starts the clip, then the coroutine resets the main volume to zero and fades it in
        /// while fading the mood channel out. When the clip is already on the main channel, Play
        /// returns early and only the crossfade runs.
        /// </summary>
        public void PlayMainAgain(AudioClip c, bool forcePlay = false)
        {
            Play(c);
            StartCoroutine(iPlayMainAgain(c));
        }

        System.Collections.IEnumerator iFadeOut(float speed)
        {
            // Each fixed step removes speed from both volumes. For example, a channel at 0.5 with
            // the default 0.025 reaches zero after 20 steps, and the loop ends only when both
            // channels are at zero.
            while (audioChannelMain.volume > 0 || audioChannelMood.volume > 0)
            {
                audioChannelMain.volume = Mathf.Clamp(audioChannelMain.volume - speed, 0, Constants.MUSIC_VOLUME);
                audioChannelMood.volume = Mathf.Clamp(audioChannelMood.volume - speed, 0, Constants.MUSIC_VOLUME);

                // Steps follow the fixed timestep, so the fade length depends on physics timing
                // rather than frame rate.
                yield return new WaitForFixedUpdate();
            }

            audioChannelMain.Stop();
            audioChannelMood.Stop();
        }

        System.Collections.IEnumerator iPlayMood(AudioClip c)
        {
            isPlayingMood = true;
            audioChannelMood.clip = c;
            audioChannelMood.volume = 0;
            audioChannelMood.loop = true;
            audioChannelMood.Play();

            // Volume change per fixed step in each direction.
            float speed = 0.05f;
            while (true)
            {
                UserSettings settings = App.getSettings();
                // If the user has disabled music, the fade stops early and ApplySettings leaves
                // both channels at zero.
                if (settings != null && !settings.MusicEnabled)
                    break;

                audioChannelMood.volume = Mathf.Clamp(audioChannelMood.volume + speed, 0, Constants.MUSIC_VOLUME);
                audioChannelMain.volume = Mathf.Clamp(audioChannelMain.volume - speed, 0, Constants.MUSIC_VOLUME);

                // The loop ends once main is effectively silent and mood is within 0.01 of full.
                // ApplySettings then snaps both to exact values: main 0 and mood
                // Constants.MUSIC_VOLUME.
                if (audioChannelMain.volume < 0.01f && audioChannelMood.volume >= Constants.MUSIC_VOLUME - 0.01f)
                {
                    break;
                }

                yield return new WaitForFixedUpdate();
            }

            ApplySettings();
        }

        System.Collections.IEnumerator iPlayMainAgain(AudioClip c)
        {
            isPlayingMood = false;
            audioChannelMain.clip = c;
            audioChannelMain.volume = 0;
            audioChannelMain.loop = true;

            // This is twice the mood fade-in rate, so returning to the main track takes about half
            // as many steps.
            float speed = 0.1f;
            while (true)
            {
                UserSettings settings = App.getSettings();
                if (settings != null && !settings.MusicEnabled)
                    break;

                audioChannelMain.volume = Mathf.Clamp(audioChannelMain.volume + speed, 0, Constants.MUSIC_VOLUME);
                audioChannelMood.volume = Mathf.Clamp(audioChannelMood.volume - speed, 0, Constants.MUSIC_VOLUME);

                if (audioChannelMood.volume < 0.01f && audioChannelMain.volume >= Constants.MUSIC_VOLUME - 0.01f)
                {
                    break;
                }

                yield return new WaitForFixedUpdate();
            }

            ApplySettings();
        }

        public void Stop()
        {
            audioChannelMain.Stop();
            audioChannelMood.Stop();
            // Clearing the clips means a later Play with the same track is not skipped by its name
            // check.
            audioChannelMain.clip = null;
            audioChannelMood.clip = null;
            isPlayingMood = false;
        }

        public void ApplySettings()
        {
            UserSettings settings = App.getSettings();
            float userMusic = settings.MusicVolume;

            // If Music is disabled at init or respective user setting, pause both channels
            if (!settings.MusicEnabled)
            {
                if (audioChannelMain != null)
                    audioChannelMain.volume = 0;
                if (audioChannelMood != null)
                    audioChannelMood.volume = 0;
            }
            else
            {
                if (audioChannelMain != null)
                {
                    // Only the channel chosen by isPlayingMood gets full volume, and the mood
                    // channel is touched only when it has a clip.
                    audioChannelMain.volume = !isPlayingMood ? Constants.MUSIC_VOLUME : 0f;

                    if (audioChannelMood.clip != null)
                        audioChannelMood.volume = !isPlayingMood ? 0 : Constants.MUSIC_VOLUME;
                }
            }
        }

        private void Log(string s)
        {
            if (verbose)
                Debug.Log("<b>Music Manager</b>\n" + s);
        }

        private void LogWarning(string s)
        {
            Debug.LogWarning("<b>Music Manager Warning</b>\n" + s);
        }

        public void Start()
        {
            // This overrides the inspector value at start, so Log output is on from then on.
            // Play's own message follows App.verbose instead.
            verbose = true;
        }
    }
}

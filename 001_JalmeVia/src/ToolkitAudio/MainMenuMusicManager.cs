/*
 * Plays menu music as a shuffled cycle: an opening track, then each listed track once in random
 * order, then the opening track again. StartSequence resets the cycle and sets mIsStarted. Update
 * then starts the next track whenever the music channel falls silent. ToggleSequence applies a
 * mixer snapshot and either re-enables the sequence or schedules DelayStopMusic, which clears
 * mIsStarted so Update stops starting tracks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarraRel;

namespace ToolkitAudio
{
    public class MainMenuMusicManager : MonoSingleton<MainMenuMusicManager>
    {
        bool mIsStarted;
        /// <summary>
        /// The ten tracks of one cycle; only copies are consumed, so this array stays whole.
        /// </summary>
        readonly string [] mOriginalMusicTracks = { Sound.RL_MusicAngelWings,
                                                    Sound.RL_MusicDarkness, Sound.RL_MusicFlyingForever,
                                                    Sound.RL_MusicICanBe, Sound.RL_MusicInMyDreams, Sound.RL_MusicLacuna,
                                                    Sound.RL_MusicLoveThruTheNight,
                                                    Sound.RL_MusicSeeingWhatsNext, Sound.RL_MusicWeSpeakChinese,
                                                    Sound.RL_MusicWhiplash };

        List<string> mCurrentPlaylist = new List<string>();

        public void StartSequence()
        {
            if (SoundManager.Instance.IsPlaying(EAudioType.Music))
                SoundManager.Instance.Stop(EAudioType.Music);

            // A fresh copy, so the removals made in Update leave the track array intact.
            mCurrentPlaylist = new List<string>(mOriginalMusicTracks);
            SoundManager.Instance.Play(Sound.RL_MusicFirework);
            mIsStarted = true;
        }

        public void ToggleSequence(string aSnapshotName, float aTimeDelay)
        {
            SoundManager.Instance.ApplySnapshot(aSnapshotName, aTimeDelay);

            // Only the exact name "MusicOn" re-enables the sequence, and calls off a stop still
            // waiting; any other snapshot name schedules a stop.
            if(aSnapshotName == "MusicOn")
            {
                StopAllCoroutines();
                mIsStarted = true;
            }
            else
                StartCoroutine(DelayStopMusic(aTimeDelay));
        }

        private void Update()
        {
            // Polled each frame, so the next track begins as soon as no music plays and tracks run
            // back to back.
            if (mIsStarted && !SoundManager.Instance.IsPlaying(EAudioType.Music))
            {
                // An emptied playlist ends the cycle: the list is refilled and the opening track
                // plays before the next shuffle.
                if (mCurrentPlaylist.Count == 0)
                {
                    mCurrentPlaylist = new List<string>(mOriginalMusicTracks);
                    SoundManager.Instance.Play(Sound.RL_MusicFirework);
                }
                else
                {
                    // The int overload of Random.Range excludes the upper bound, so with 3 tracks
                    // left the index is 0, 1 or 2; removing the pick means no track repeats within
                    // a cycle.
                    int vRandom = Random.Range(0, mCurrentPlaylist.Count);
                    string vName = mCurrentPlaylist[vRandom];
                    mCurrentPlaylist.RemoveAt(vRandom);
                    SoundManager.Instance.Play(vName);
                }
            }
        }

        /// <summary>
        /// Clearing mIsStarted after the stop keeps Update from starting the next track;
        /// StopAllCoroutines in ToggleSequence cancels this stop while it still waits.
        /// </summary>
        IEnumerator DelayStopMusic(float aDelay)
        {
            yield return new WaitForSeconds(aDelay);
            SoundManager.Instance.Stop(EAudioType.Music);
            mIsStarted = false;
        }
    }
}

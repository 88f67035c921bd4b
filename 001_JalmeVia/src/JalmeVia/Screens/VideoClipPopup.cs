/*
 * Plays the cinematic video chosen by the config passed at open time and reports an Ok result when
 * playback reaches its end. The config's callback runs when the popup object is destroyed.
 */
using GarraRel.Screens;
using GarraRel.Utility.Extensions;
using JalmeVia.GameManagement;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Utility.Unity;

namespace JalmeVia.Screens
{
	public class VideoClipPopup : BasePopup
	{
		public struct SPopupConfig
		{
			public EGameCinematic	Cinematic;
			public System.Action	VideoEndedCallback;
		}

		[SerializeField] private VideoPlayer			m_VideoPlayer;
		[SerializeField] private RawImage				m_VideoRawImage;
		[SerializeField] private AudioSource			m_AudioSource;
		[SerializeField] private SOCinematicConfiguration	m_CinematicConfiguration;

		private SPopupConfig mConfig;

		#region API
		#region UNITY_API

		private void Awake()
		{
			m_VideoPlayer.ValidateMissingLink();
			m_VideoRawImage.ValidateMissingLink();
		}

		/// <summary>
		/// The end callback runs at destruction, not when the video ends.
		/// </summary>
		private void OnDestroy()
		{
			mConfig.VideoEndedCallback.SafeInvoke();
		}

		#endregion UNITY_API

		protected override void OnInit(object aParameter)
		{
			// An unboxing cast, so any parameter that is not a SPopupConfig makes it throw.
			mConfig = (SPopupConfig)aParameter;

			StartCoroutine(PlayMovie(m_CinematicConfiguration.GetCinematicVideo(mConfig.Cinematic)));
		}

		#endregion API

		private IEnumerator PlayMovie(VideoClip aVideoClip)
		{
			// With no clip nothing plays and no result is reported from here.
			if(aVideoClip == null)
			{
				yield break;
			}

			// The image stays transparent until a frame texture exists, and audio track 0 is
			// routed to the popup's AudioSource.
			m_VideoRawImage.color = Color.clear;
			m_VideoPlayer.playOnAwake = false;
			m_AudioSource.playOnAwake = false;
			m_VideoPlayer.EnableAudioTrack(0, true);
			m_VideoPlayer.SetTargetAudioSource(0, m_AudioSource);

			m_VideoPlayer.clip = aVideoClip;
			m_VideoPlayer.Prepare();

			// Checks preparation every 0.1 seconds instead of every frame.
			while(!m_VideoPlayer.isPrepared)
			{
				yield return new WaitForSeconds(0.1f);
			}

			m_VideoRawImage.texture = m_VideoPlayer.texture;
			m_VideoRawImage.color = Color.white;

			m_VideoPlayer.loopPointReached += OnVideoLoopPointReached;

			m_VideoPlayer.Play();
			m_AudioSource.Play();
		}

		/// <summary>
		/// Unsubscribes first so the handler runs only once, then stops the video and clears the
		/// clip before reporting Ok.
		/// </summary>
		private void OnVideoLoopPointReached(UnityEngine.Video.VideoPlayer aVideoPlayer)
		{
			m_VideoPlayer.loopPointReached -= OnVideoLoopPointReached;

			m_VideoPlayer.Stop();
			m_VideoPlayer.clip = null;

			OnUserActionResult(EPopupResult.Ok);
		}
	}
}

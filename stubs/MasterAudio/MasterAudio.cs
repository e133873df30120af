// Stand-in for Dark Tonic's Master Audio (DarkTonic.MasterAudio), the audio device: it keeps what is played and plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		// Every sound group played, in order; a test may read or clear it.
		public static readonly List<string> SoundsPlayed = new List<string>();
		static readonly Dictionary<string, MasterAudioGroup> s_groups = new Dictionary<string, MasterAudioGroup>();

		static PlaySoundResult Play(string sType)
		{
			SoundsPlayed.Add(sType);
			// Any name plays here and gets a new group on first use; Master Audio plays only
			// groups set up in its scene and reports failure for others.
			if (!s_groups.TryGetValue(sType, out MasterAudioGroup group))
				s_groups[sType] = group = new MasterAudioGroup(sType);
			SoundGroupVariation variation = new SoundGroupVariation(group);
			variation.VarAudio.Play();
			return new PlaySoundResult(variation);
		}

		public static bool PlaySoundAndForget(string sType) { return Play(sType).ActingVariation.IsPlaying; }
		/// <summary>
		/// These 3D calls ignore sourceTrans in this stub; Master Audio places the sound at that
		/// Transform, and the Follow variants keep it moving with it.
		/// </summary>
		public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans) { return Play(sType).ActingVariation.IsPlaying; }
		public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans) { return Play(sType).ActingVariation.IsPlaying; }
		public static PlaySoundResult PlaySound(string sType) { return Play(sType); }
		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans) { return Play(sType); }
	}

	public class MasterAudioGroup
	{
		public string name { get; private set; }

		internal MasterAudioGroup(string name) { this.name = name; }
	}

	// One playing sound: it plays until stopped, as nothing here has a length.
	public class SoundGroupVariation
	{
		public bool useFades;

		public MasterAudioGroup ParentGroup { get; private set; }
		public AudioSource VarAudio { get; private set; }
		public bool IsPlaying { get { return VarAudio.isPlaying; } }

		internal SoundGroupVariation(MasterAudioGroup parent)
		{
			ParentGroup = parent;
			VarAudio = new AudioSource();
		}

		public void Stop() { VarAudio.Stop(); }
		/// <summary>
		/// Stops at once in this stub; Master Audio's FadeOutNow fades the variation out over its
		/// fade time before stopping.
		/// </summary>
		public void FadeOutNow() { VarAudio.Stop(); }
	}

	public class PlaySoundResult
	{
		public SoundGroupVariation ActingVariation { get; private set; }

		internal PlaySoundResult(SoundGroupVariation variation) { ActingVariation = variation; }
	}

	// Master Audio keeps these in PlayerPrefs; a value never set reads as null.
	public static class PersistentAudioSettings
	{
		const string MixerMuteKey = "MA_mixerMute";
		const string MusicMuteKey = "MA_musicMute";

		public static bool? MixerMuted { get { return Get(MixerMuteKey); } set { Set(MixerMuteKey, value); } }
		public static bool? MusicMuted { get { return Get(MusicMuteKey); } set { Set(MusicMuteKey, value); } }

		static bool? Get(string key)
		{
			if (!PlayerPrefs.HasKey(key))
				return null;
			return PlayerPrefs.GetInt(key) != 0;
		}

		static void Set(string key, bool? value)
		{
			if (value.HasValue)
				PlayerPrefs.SetInt(key, value.Value ? 1 : 0);
			else
				PlayerPrefs.DeleteKey(key);
		}
	}

	// A music player: it keeps the playlist asked for, its play state and its volume, and fades the volume over time.
	public class PlaylistController : MonoBehaviour
	{
		public enum PlaylistStates { Stopped, Playing, Paused }

		float m_fadeFrom, m_fadeTo, m_fadeTime, m_fadeElapsed;

		public PlaylistStates PlaylistState { get; private set; }
		public string PlaylistName { get; private set; } = "";
		public float PlaylistVolume { get; set; } = 1f;
		public bool IsFading { get; private set; }

		public void StartPlaylist(string playlistName)
		{
			PlaylistName = playlistName;
			PlaylistState = PlaylistStates.Playing;
		}

		public void ChangePlaylist(string playlistName) { StartPlaylist(playlistName); }

		public void StopPlaylist()
		{
			PlaylistState = PlaylistStates.Stopped;
			IsFading = false;
		}

		public void PausePlaylist()
		{
			if (PlaylistState == PlaylistStates.Playing)
				PlaylistState = PlaylistStates.Paused;
		}

		public bool UnpausePlaylist()
		{
			if (PlaylistState != PlaylistStates.Paused)
				return false;
			PlaylistState = PlaylistStates.Playing;
			return true;
		}

		public void FadeToVolume(float targetVolume, float fadeTime)
		{
			if (fadeTime <= 0f)
			{
				PlaylistVolume = targetVolume;
				IsFading = false;
				return;
			}
			m_fadeFrom = PlaylistVolume;
			m_fadeTo = targetVolume;
			m_fadeTime = fadeTime;
			m_fadeElapsed = 0f;
			IsFading = true;
		}

		void Update()
		{
			if (!IsFading)
				return;
			m_fadeElapsed += Time.unscaledDeltaTime;
			float t = m_fadeElapsed >= m_fadeTime ? 1f : m_fadeElapsed / m_fadeTime;
			PlaylistVolume = m_fadeFrom + (m_fadeTo - m_fadeFrom) * t;
			if (t >= 1f)
				IsFading = false;
		}
	}
}

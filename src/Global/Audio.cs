using System;
using UnityEngine;

/// <summary>
/// The interface sounds, played through one AudioSource on the "Audio" object. Nothing plays when
/// IsSoundsOn says no. Clips come from Resources/Sounds: "Click", and "&lt;category&gt;/1".."/N" for a
/// category (CategorySize of them).
/// </summary>
public static class Audio
{
	public static Func<bool> IsSoundsOn;
	public static int CategorySize = 3;

	/// <summary>Set by the interface; from then on the music ("Sounds/Music", looped) plays while it says so.</summary>
	public static Func<bool> IsMusicOn {
		set {
			isMusicOn = value;
			if (Source.GetComponent<Music>() == null)
				Source.gameObject.AddComponent<Music>();
		}
	}

	static Func<bool> isMusicOn;

	static float volume = 1;
	static AudioSource source;

	public static float Volume {
		get { return volume; }
		set {
			volume = value;
			if (source != null)
				source.volume = value;
		}
	}

	static bool SoundsOn {
		get { return IsSoundsOn == null || IsSoundsOn(); }
	}

	static AudioSource Source {
		get {
			if (source == null) {
				GameObject go = new GameObject("Audio");
				source = go.AddComponent<AudioSource>();
				source.volume = volume;
			}
			return source;
		}
	}

	/// <summary>The last clip handed to the AudioSource.</summary>
	public static AudioClip LastPlayed { get; private set; }

	public static void Play(AudioClip clip)
	{
		if (clip == null || !SoundsOn)
			return;
		LastPlayed = clip;
		Source.PlayOneShot(clip, volume);
	}

	public static void PlayClick()
	{
		Play(Resources.Load<AudioClip>("Sounds/Click"));
	}

	public static void PlayOneOfCategory(string category)
	{
		Play(Resources.Load<AudioClip>("Sounds/" + category + "/" + UnityEngine.Random.Range(1, CategorySize + 1)));
	}

	/// <summary>Starts and stops the looped music as IsMusicOn says, every frame.</summary>
	class Music : MonoBehaviour
	{
		AudioSource music;

		void Awake()
		{
			music = gameObject.AddComponent<AudioSource>();
			music.clip = Resources.Load<AudioClip>("Sounds/Music");
			music.loop = true;
			music.volume = volume;
		}

		void Update()
		{
			bool on = isMusicOn();
			if (on && !music.isPlaying)
				music.Play();
			else if (!on && music.isPlaying)
				music.Stop();
		}
	}
}

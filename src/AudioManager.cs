using UnityEngine;

/// <summary>
/// Plays the game's sounds on the persistent "PermanentAudioSource" object: one-shots on its own
/// source, the perfect-stop melody on child 0, the rain loop on child 1 and the menu music on
/// child 2 (the order AudioButton reads them in).
/// </summary>
public class AudioManager : MonoBehaviour
{
	static AudioManager singleton;

	AudioSource main;
	AudioSource pitched;
	AudioSource looped;
	AudioSource background;

	AudioClip[] clips;

	public enum AudioClips
	{
		CoinCollected,
		GameOver,
		Rotation,
		RotationFinished,
		Thunder,
		Rain,
		MainMenu,
		Tap,
		SpecialButton,
		VideoWatched,
		GameStart,
		BallRollStart,
		PerfectStop,
		Cut,
		CarStart,
		Crash,
		AmbulanceSiren,
		PoliceSiren,
		AutoHorn,
		EmergencyStop,
		TiltStop
	}

	void Awake()
	{
		if (!singleton)
		{
			singleton = this;
		}
		else
		{
			DestroyObject(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);

		main = GetComponent<AudioSource>();
		pitched = transform.GetChild(0).GetComponent<AudioSource>();
		looped = transform.GetChild(1).GetComponent<AudioSource>();
		background = transform.GetChild(2).GetComponent<AudioSource>();

		// Each clip is loaded once, from Resources/Sounds/<member name>.
		System.Array members = System.Enum.GetValues(typeof(AudioClips));
		clips = new AudioClip[members.Length];
		foreach (AudioClips member in members)
		{
			clips[(int)member] = Resources.Load("Sounds/" + member) as AudioClip;
		}
	}

	/// <summary>
	/// Plays a clip on the source it belongs to. Does nothing when there is no AudioManager.
	/// </summary>
	public static void PlayClip(AudioClips clip)
	{
		if (!singleton)
		{
			return;
		}
		AudioClip sound = singleton.clips[(int)clip];
		if (sound == null)
		{
			return;
		}

		switch (clip)
		{
		case AudioClips.PerfectStop:
			singleton.pitched.PlayOneShot(sound);
			break;
		case AudioClips.Rain:
			singleton.looped.clip = sound;
			singleton.looped.loop = true;
			singleton.looped.Play();
			break;
		case AudioClips.MainMenu:
			singleton.background.clip = sound;
			singleton.background.loop = true;
			singleton.background.Play();
			break;
		default:
			singleton.main.PlayOneShot(sound);
			break;
		}
	}

	/// <summary>
	/// Stops the looped source, which ends the rain.
	/// </summary>
	public static void Stop()
	{
		if (singleton)
		{
			singleton.looped.Stop();
		}
	}

	/// <summary>
	/// Raises the melody source by one semitone.
	/// </summary>
	public static void IncreasePitch()
	{
		if (singleton)
		{
			singleton.pitched.pitch *= 1.0595f;
		}
	}

	public static void ResetPitch()
	{
		if (singleton)
		{
			singleton.pitched.pitch = 1f;
		}
	}
}

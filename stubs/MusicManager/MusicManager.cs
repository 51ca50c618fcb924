// Stand-in for the MusicManager background-music asset (MusicManager): a replacement written from the game's
// calls. One looping music track on a hidden object that survives scene loads; volume changes fade over time.
using UnityEngine;

public class MusicManager : MonoBehaviour
{
	static MusicManager FInstance;
	AudioSource FSource;
	float FVolume = 1f;		// the volume set last, which a fade reaches
	float FFade_Speed;		// volume per second, 0 while not fading

	static MusicManager Instance
	{
		get
		{
			if (FInstance == null)
			{
				var go = new GameObject("~MusicManager");
				DontDestroyOnLoad(go);
				FInstance = go.AddComponent<MusicManager>();
				FInstance.FSource = go.AddComponent<AudioSource>();
				FInstance.FSource.spatialBlend = 0f;
			}
			return FInstance;
		}
	}

	// Plays the clip from its start (unless it is the one playing), fading in from silence over fadeInTime.
	public static void play(AudioClip clip, float fadeInTime = 0f, bool loop = true)
	{
		var m = Instance;
		m.FSource.loop = loop;
		if (m.FSource.clip == clip && m.FSource.isPlaying) return;
		m.FSource.clip = clip;
		m.FSource.volume = fadeInTime > 0f ? 0f : m.FVolume;
		m.FFade_Speed = fadeInTime > 0f ? m.FVolume / fadeInTime : 0f;
		m.FSource.Play();
	}

	public static void pause() { Instance.FSource.Pause(); }

	public static void unpause() { Instance.FSource.UnPause(); }

	// Goes to the volume over fadeTime seconds (at once for 0).
	public static void setVolume(float volume, float fadeTime)
	{
		var m = Instance;
		m.FVolume = volume;
		if (fadeTime > 0f)
		{
			m.FFade_Speed = Mathf.Abs(volume - m.FSource.volume) / fadeTime;
		}
		else
		{
			m.FFade_Speed = 0f;
			m.FSource.volume = volume;
		}
	}

	void Update()
	{
		if (FFade_Speed <= 0f) return;
		FSource.volume = Mathf.MoveTowards(FSource.volume, FVolume, FFade_Speed * Time.deltaTime);
		if (FSource.volume == FVolume) FFade_Speed = 0f;
	}
}

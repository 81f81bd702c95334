/*
 * Keeps a sound button's sprite in step with four audio sources found under the object named
 * PermanentAudioSource: that object and its first three children. Awake looks them up and sets the
 * sprite, and ToggleAudio flips each source's mute flag on its own. The sprite always shows the
 * state of the parent source only.
 */
using UnityEngine;
using UnityEngine.UI;
public class AudioButton : MonoBehaviour 
{
	public Sprite AudioOn;
	public Sprite AudioOff;

	AudioSource permanentAudioSource;
	AudioSource permanentAudioSource_Pitched;
	AudioSource permanentAudioSource_Background;
	AudioSource permanentAudioSource_Looped;
	
	Image AudioButtonImage;

	void Awake()
	{
		permanentAudioSource = GameObject.Find ("PermanentAudioSource").GetComponent<AudioSource> ();
		// Children are taken by position: index 0 is the pitched source, 1 the looped one and 2
		// the background one, so reordering them in the hierarchy swaps these roles.
		permanentAudioSource_Pitched = GameObject.Find ("PermanentAudioSource").transform.GetChild (0).GetComponent<AudioSource> ();
		permanentAudioSource_Looped = GameObject.Find ("PermanentAudioSource").transform.GetChild (1).GetComponent<AudioSource> ();
		permanentAudioSource_Background = GameObject.Find ("PermanentAudioSource").transform.GetChild (2).GetComponent<AudioSource> ();
		AudioButtonImage = this.gameObject.GetComponent<Image>();
		AudioButtonImage.sprite = permanentAudioSource.mute ? AudioOff : AudioOn;
	}

	public void ToggleAudio()
	{
		permanentAudioSource.mute = !permanentAudioSource.mute;
		permanentAudioSource_Pitched.mute = !permanentAudioSource_Pitched.mute;
		permanentAudioSource_Background.mute = !permanentAudioSource_Background.mute;
		permanentAudioSource_Looped.mute = !permanentAudioSource_Looped.mute;
		AudioButtonImage.sprite = permanentAudioSource.mute ? AudioOff : AudioOn;
	}
}

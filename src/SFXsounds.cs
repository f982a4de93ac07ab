/*
 * Plays one-shot sound effects from an indexed clip array through a shared AudioSource. Named
 * wrappers map game events to fixed indices, and the inspector test flag replays the most recent
 * sound once.
 */
using UnityEngine;

public class SFXsounds : MonoBehaviour {

	public bool disableSFX;

	public AudioClip[] soundClips;
	// 0 crash
	// 1 honk
	// 2 gasp a
	// 3 gasp b
	// 4 bump
	// 5 door open

	public AudioSource _audioSource;

	int lastSound = 0;
	public bool test;

	private void Start () {
		
	}

    private void Update () {
		if (test) {
			test = false;
			if (_audioSource.enabled) {
				PlaySound(lastSound);
			}
		}
    }

	public void PlaySound (int whichSound) {
		
		// When effects are disabled or the source component is off, nothing plays and lastSound is
		// left unchanged.
		if (disableSFX || !_audioSource.enabled) {
			return;			
		}
		
		lastSound = whichSound;

        _audioSource.PlayOneShot(soundClips[whichSound]);
		
	}

	public void Crashed () {
		PlaySound(0);
	}

	public void Honk () {
		PlaySound(1);
	}

	public void Gasp () {
		// The integer Random.Range excludes 10, so 6 to 9 (four of ten values) pick clip 2 and 0
		// to 5 pick clip 3.
		if (Random.Range(0,10)>5) {
			PlaySound(2);
		} else {
			PlaySound(3);
		}
	}	
	public void DoorOpen () {
		PlaySound(5);
	}	

	public void BumpSound () {
		PlaySound(4);
	}

}

/*
 * Plays a soundtrack playlist: a random track starts first, and each time the source stops, the
 * next index plays, wrapping from the last track back to 0.
 */
using UnityEngine;

public class SoundtrackAudio : MonoBehaviour {

    public AudioSource _audio;
    public AudioClip[] trackList;
    public int whichTrack;
	
	void Start () {
        int _startTrack = Random.Range(0,trackList.Length);
        PlayTrack(_startTrack);
    }

	void Update () {
		if (!_audio.isPlaying) {
			// With 4 tracks, track 3 is followed by (3 + 1) % 4 = 0.
			PlayTrack((whichTrack+1) % trackList.Length);
		}
	}

	public void PlayTrack (int _whichTrack) {
        if (_audio.enabled) {
            whichTrack = _whichTrack;
            _audio.clip = trackList[whichTrack];
            _audio.Play();
        }
	}
}

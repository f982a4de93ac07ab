/*
 * Acts as a start overlay. While it is enabled it freezes the player's controls. After a 1.25
 * second delay, a click or key press with the pointer low on the screen either hands control to
 * the player or opens the text menu. It then stamps the level start time and hides itself.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {


	public GameObject button, fpsText;

	public bool textMenuButton, settingsCloseButton;
	public GameObject textMenu,fader;
	public PlayerController _player;
	public GameObject instructions;
	/// <summary>
	/// Time the overlay was last enabled; the 1.25 second input delay in Update is measured from
	/// it.
	/// </summary>
	float enabledSince = -1f;

	/// <summary>
	/// Cleared once the instructions have been shown; OnEnable does not reset it, so they appear
	/// only once for each component instance.
	/// </summary>
	bool firstplay =true;

	void Start() 
	{
		firstplay = true;
		button.SetActive(false);
		_player.freezeControls = true;
		enabledSince = Time.time;
	}
	void OnEnable() {
		button.SetActive(false);
		enabledSince = Time.time;
		_player.freezeControls= true;
	}
	void Update () {
		if(!button.activeSelf){
			button.SetActive(true);
		}

		if(Time.time - enabledSince > 1.25f) {

			button.SetActive(true);
			if (Input.GetMouseButton(0)||Input.anyKey)
			{
				if(!settingsCloseButton){
					// Input.mousePosition counts pixels up from the bottom, so this accepts the
					// lower 65% of the screen, e.g. y 600 on a 1000 pixel screen gives 0.6.
					if (Input.mousePosition.y/Screen.height < 0.65F)
					{
						if (textMenuButton){
							if(firstplay){
								instructions.SetActive(true);
								firstplay =false;
							}

							//reset these to stop world lag on level load
							_player.spawnTime = Time.time;
							_player.music.GetComponent<AudioSource>().enabled = true;
						
							_player.freezeControls = false;
							_player.continueButton.SetActive(true);
							_player.suggestWebStore.SetActive(false);

							_player.idleSince = Time.time;
						}else{
							if(settingsCloseButton){
								_player.settingsMenu.SetActive(false);
								_player.freezeControls= false;
							}else{
								textMenu.SetActive(true);
							}
							
						}
						//start the level timer here
						//do not affect timer if pressed settings close button
						if(!settingsCloseButton){
							if(fader!=null)
							{
								fader.SetActive(true);
							}
							_player.startedLevelTime = Time.time;
						}
					

						// Disabling the overlay stops Update; enabling it again runs OnEnable,
						// which restarts the delay and freezes controls.
						gameObject.SetActive(false);
					}

				}
			}
		}
	}

}

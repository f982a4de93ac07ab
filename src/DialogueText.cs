/*
 * Types currentDialogueText into txt a few characters at a time, restarting on each enable or
 * whenever the text changes, and activates showOnComplete once the whole string is shown.
 */
using UnityEngine;

public class DialogueText : MonoBehaviour {

    public TextMesh speakerNameText;
    public string speakerName;

    [Multiline]
    public string currentDialogueText;
    private int currentProgress = 0;
    private bool typing = false;
    private float lastLetter = 0.0f;
    public GameObject showOnComplete;

	public TextMesh txt;
	public float characterDelay = 0.1f;
	public int charactersPerUpdate = 1;
    
	private string lastDialogueText = string.Empty;

	private void OnEnable() {
		PrintTextOnScreen();
	}

	void Update() {
		if(currentDialogueText != lastDialogueText) {
			lastDialogueText = currentDialogueText;
			PrintTextOnScreen();
		}
		if(typing && Time.time - lastLetter > characterDelay)
		{
			currentProgress++;
			// Progress counts steps, not characters: with charactersPerUpdate 3, step 4 asks for
			// 12 characters, clamped to the string length so Substring stays in range.
			int printProgress = currentProgress * charactersPerUpdate;
			if( printProgress > currentDialogueText.Length) { printProgress = currentDialogueText.Length; }
			txt.text = currentDialogueText.Substring(0,printProgress);
			lastLetter = Time.time;
			if( currentProgress * charactersPerUpdate >= currentDialogueText.Length){
				typing = false;
				if(showOnComplete != null) { showOnComplete.SetActive(true); }
			}
		}
	}

	/// <summary>
	/// Clears the text and rewinds the timer and progress so typing starts over.
	/// </summary>
	private void PrintTextOnScreen() {
		txt.text = string.Empty;
		lastDialogueText = currentDialogueText;
		lastLetter = Time.time;
		currentProgress = 0;
		typing = true;
	}
}

/*
 * Clicking this object shows the menu object if it is hidden and hides it if it is shown.
 */
using UnityEngine;

public class ToggleMenuVis : MonoBehaviour {

    public GameObject menuNull;

    void OnMouseDown () {
		menuNull.SetActive(!menuNull.activeSelf);
    }
}

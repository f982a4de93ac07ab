/*
 * Clicking this object's collider either hides the version modal or asks it to open the iOS or
 * Android store, depending on thisButton.
 */
using UnityEngine;

public class ModalButton : MonoBehaviour {
	public enum modalButtonValues{close,goIos,goAndroid};
	public VersionModal _versionModal;
	public modalButtonValues thisButton;
	void OnMouseDown(){
		
		switch (thisButton){
			case modalButtonValues.close:_versionModal.modal.SetActive(false);break;
			case modalButtonValues.goIos: _versionModal.VisitStore(true);break;
			case modalButtonValues.goAndroid: _versionModal.VisitStore(false);break;
			
		}
	}
}

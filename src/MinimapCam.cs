/*
 * Each frame copies the player's and the destination's world X and Z positions onto two map views,
 * multiplying them by fixed scale factors. It also turns both views to the player's heading at a
 * fixed 90 degree pitch.
 */
using UnityEngine;

public class MinimapCam : MonoBehaviour {

	public GameObject player;
	public GameObject destinationMarker;
	public GameObject mapDestMarker;
	public GameObject destinaionCollider;
	public GameObject worldMapLocation;
	/// <summary>
	/// Converts world units to minimap camera local units, e.g. player x 200 at 0.01 puts the
	/// camera at local x 2.
	/// </summary>
	public float moveScale = 0.01f;
	public float destScale = 0.01f;
	public float worldMoveScale = 0.00305f;
	public float destWorldScale = 0.00305f;
	
	public bool useTweenRotation = true;
	public float tweenSpeed = 0.5f;
	void Start () {
	
	}
	void Update () {
	//player pos * moveScale = minimapCamPos
	transform.localPosition = new Vector3
		(
			player.transform.position.x * moveScale,
			transform.localPosition.y,
			player.transform.position.z * moveScale
		);
	mapDestMarker.transform.localPosition = new Vector3
		(
			destinaionCollider.transform.position.x * destScale,
			mapDestMarker.transform.localPosition.y,
			destinaionCollider.transform.position.z * destScale
		);
	
	// With tweening the camera eases toward the player's heading; the else branch snaps straight
	// to it.
	if(useTweenRotation){
		iTween.RotateUpdate(gameObject, new Vector3(90,player.transform.eulerAngles.y,0), tweenSpeed);
	}else{
		transform.eulerAngles = new Vector3
	(
		90,
		player.transform.eulerAngles.y,
		0
	);
	}
	
	worldMapLocation.transform.localPosition = new Vector3
	(
			player.transform.position.x * worldMoveScale,
			0,
			player.transform.position.z * worldMoveScale
	);
	
	// Unlike the camera, the world map marker snaps to the heading with no tween.
	worldMapLocation.transform.localEulerAngles = new Vector3
	(
		90,
		player.transform.eulerAngles.y,
		0
	);
	
	destinationMarker.transform.localPosition = new Vector3
	(
			destinaionCollider.transform.position.x * destWorldScale,
			destinationMarker.transform.localPosition.y,
			destinaionCollider.transform.position.z * destWorldScale
	);
		
	}
}

/*
 * Turns a character toward the player when the player is near and watching is allowed. It enables
 * the ragdoll's head look within 10 units. CrashedInto activates the ragdoll only when canRagDoll
 * is set.
 */
using UnityEngine;

public class npcController : MonoBehaviour {

	public Animator anim;
	public RagdollController _ragdoll;
	public bool canRagDoll;
	public GameObject player;
	public GameObject looker;
	public float playerDist;
	public float payAttentionDist = 5;
	public GameObject tilter;
	public bool canWatchPlayer;
	public void CrashedInto(){
		
		if(canRagDoll){
			_ragdoll.ActivateRagdoll();
		}
	}
	
	void Update(){
		playerDist = Vector3.Distance(transform.position, player.transform.position);
		if(playerDist<payAttentionDist && canWatchPlayer){
			// Looker snaps to face the player, then tilter eases only around Y to match that
			// heading.
			looker.transform.LookAt(player.transform);
			iTween.RotateUpdate(tilter, new Vector3(0,looker.transform.eulerAngles.y,0), 1);
		}
		
		if(_ragdoll && _ragdoll.useHeadLook){
			_ragdoll.looking = playerDist < 10;
		}
	}
}

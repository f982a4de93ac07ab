/*
 * Switches a character between an animated pose and physics-driven limbs. Setting ragdollActive,
 * directly or through ActivateRagdoll and DeactivateRagdoll, is applied by UpdateRagdollState. It
 * gives the limb rigidbodies and colliders one state, and the main rigidbody, main collider object
 * and Animator the opposite one. While inactive, limbs are snapped back to the local poses
 * recorded in Start; this repeats every refreshSkeletonInterval seconds and one and three seconds
 * after enabling. LateUpdate, which runs after animation, turns the head toward a player.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class RagdollController : MonoBehaviour {	
	public float _force = 100f;
	public bool ragdollActive;
	private bool lastActive;
	public Rigidbody[] _rigidbodies;
	public Collider[] _colliders;
	public Vector3[] bodyPartStartingPos;
	public Vector3[] bodyStartingRot;
	public GameObject normalCollider;
	public Rigidbody normalRigidbody;
	public Animator _anim;
	public Rigidbody forceObject;
	public bool deactivteOnWake;
	public float refreshSkeletonInterval = 5f;
	public bool resetPosNow;
	public bool addFoceOnRagdoll;
	public bool isPlayerController;
	public GameObject headPos;
	public bool useHeadLook;
	public GameObject frontBikeLight;
	public GameObject rearBikeLight;
	public bool looking;
	private float lastRefresh;
	public float yRot;
	public float lerpVal;
	public bool isNPC;
	private GameObject headLooker;

	void LateUpdate()
	{
		if (looking == true && !ragdollActive && useHeadLook == true)
		{
			// The animated rotation is read before LookAt, so the blend starts from this frame's
			// pose.
			Vector3 lastHeadRot = headPos.transform.eulerAngles;
				if (isNPC == false){
					// The look target sits 1.5 units above the player's position.
					headLooker.transform.LookAt(normalRigidbody.gameObject.GetComponent<AutoVehicle>().player.transform.position + new Vector3 (0, 1.5f, 0));
				}
				else
				{
					headLooker.transform.LookAt(normalRigidbody.gameObject.GetComponent<npcController>().player.transform.position + new Vector3 (0, 1.5f, 0));
				}
	            // Folds the yaw, relative to the body, into 0..180 from straight ahead: 350 becomes
	            // -10 and then 10, so the head turns fully when facing the player and not at all
	            // when the player is directly behind.
	            yRot = headLooker.transform.localEulerAngles.y;
				if (yRot >= 180)
				{
					yRot -= 360f;
				}
				if (yRot < 0)
				{
					yRot *= -1;
				}
					// Example: a yaw of 90 gives a weight of 0.5, halfway between the animated
					// pose and the look direction, both taken in world space.
					lerpVal = 1 - (yRot / 180);
					headPos.transform.rotation = Quaternion.Slerp(Quaternion.Euler(lastHeadRot), headLooker.transform.rotation, lerpVal);
				}
	}
	
	void Start(){
		if (useHeadLook == true)
		{
			headLooker = new GameObject("HeadLooker");
			headLooker.transform.parent = normalRigidbody.gameObject.transform;
			headLooker.transform.position = headPos.transform.position;
		}
		// Both arrays follow _colliders and store each part's local position and angles, so the
		// parts can be restored relative to their parents.
		bodyStartingRot = new Vector3[_colliders.Length];
		bodyPartStartingPos = new Vector3[_colliders.Length];
		for (int i=0;i<bodyPartStartingPos.Length;i++)
		{
			bodyPartStartingPos[i] = _colliders[i].gameObject.transform.localPosition;
			bodyStartingRot[i] = _colliders[i].gameObject.transform.localEulerAngles;
		}
		if (deactivteOnWake == true)
		{
			DeactivateRagdoll();
		}
	}
	
	void Update(){
		// we only refresh state if something has changed
		if (lastActive != ragdollActive){
			UpdateRagdollState();
		}
		if (resetPosNow == true)
		{
			resetPosNow = false;
			UpdateRagdollState();
		}
		// Because UpdateRagdollState resets lastRefresh, this re-snaps the idle skeleton about
		// once per interval (five seconds by default) and never while the ragdoll is active.
		if (Time.time-lastRefresh > refreshSkeletonInterval && ragdollActive == false)
		{
			UpdateRagdollState();
		}
	}
	
	void OnEnable(){
		DelayedUpdate();
	}
	
	public void DelayedUpdate(){
		StartCoroutine(DelayUpd());	
	}
	
	/// <summary>
	/// OnEnable starts this, so the state is applied again one second and then three seconds after
	/// enabling.
	/// </summary>
	IEnumerator DelayUpd(){
		yield return new WaitForSeconds(1f);
		UpdateRagdollState();
		yield return new WaitForSeconds(2f);
		UpdateRagdollState();
	}
	
	public void ActivateRagdoll()
	{
		ragdollActive = true;
		UpdateRagdollState();
	}
	
	public void DeactivateRagdoll()
	{
		ragdollActive = false;
		UpdateRagdollState();
	}
	
	private void UpdateRagdollState (){
		lastRefresh = Time.time;
		
		// Syncing lastActive stops Update from reapplying the state until ragdollActive changes
		// again.
		lastActive = ragdollActive;
		for(int i=0;i<_rigidbodies.Length;i++){
			// rigidbodies are affected by gravity and forces if ragdollActive is true
			_rigidbodies[i].isKinematic = !ragdollActive;
			_rigidbodies[i].useGravity = ragdollActive;
			// Velocities are cleared so the limbs start from rest in either state.
			_rigidbodies[i].velocity = Vector3.zero;
			_rigidbodies[i].angularVelocity = Vector3.zero;
			_rigidbodies[i].Sleep();
			if (addFoceOnRagdoll == true && ragdollActive == true)
			{
				// Example: an AutoVehicle at currentSpeed 20 gives speedy 10, so with _force 100
				// each limb gets 100 upward plus 500 along the main body's forward direction.
				// Without either controller, only the upward 100 applies.
				float speedy = 1f;
				if (isPlayerController == true)
				{
					speedy = normalRigidbody.gameObject.GetComponent<PlayerController>().moveSpeed;
				}
				else if (normalRigidbody.gameObject.GetComponent<AutoVehicle>())
				{
					speedy = normalRigidbody.gameObject.GetComponent<AutoVehicle>().currentSpeed * .5f;
				}
				else
				{
					speedy = 0f;
				}
				_rigidbodies[i].AddForce(Vector3.up *_force + normalRigidbody.gameObject.transform.forward * (_force * speedy * .5f) );
			}
			
			// _colliders is indexed by the rigidbody loop, so it must be in the same order as
			// _rigidbodies and at least as long.
			_colliders[i].enabled = ragdollActive;

			// The length check skips the restore when the stored poses don't match the collider
			// count.
			if (ragdollActive == false && bodyPartStartingPos.Length == _colliders.Length)
			{
				_colliders[i].gameObject.transform.localPosition = bodyPartStartingPos[i];
				_colliders[i].gameObject.transform.localEulerAngles = bodyStartingRot[i];
			}
			
		}
		
		normalRigidbody.isKinematic = ragdollActive;
		normalRigidbody.useGravity = !ragdollActive;
		normalCollider.SetActive(!ragdollActive);
		_anim.enabled = !ragdollActive;
	}
}

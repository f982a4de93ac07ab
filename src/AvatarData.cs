/*
 * Stores one GameObject reference, set in the Inspector, for other components.
 */
using UnityEngine;

public class AvatarData : MonoBehaviour {
    public GameObject bicycleCollider;
}

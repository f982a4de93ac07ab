/*
 * Prints the relative impact speed whenever this collider begins touching another collider.
 */
using UnityEngine;

public class BikeCollider : MonoBehaviour
{


    void OnCollisionEnter(Collision collision)
    {
        float impactSpeed = collision.relativeVelocity.magnitude;
        
        print("COLLISION WITH VELOCITY OF " + impactSpeed);
    }
}

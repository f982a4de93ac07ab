/*
 * Opens a parked car's door when a forward ray from raycastPoint hits an object tagged Player, and
 * closes it six seconds later. Update compares doorState with its last value and starts an iTween
 * rotation of doorHinge on each change, so the raycast and the timer only ever set doorState.
 * Nothing runs unless willOpenDoor is set.
 */
using UnityEngine;

public class ParkedCar : MonoBehaviour
{

    public GameObject doorHinge;
    public bool doorState = false;
    bool lastDoorState = false;

    float lastOpened = 0f;

    public GameObject raycastPoint;

    public float rayLen = 3f;

    public bool willOpenDoor;

    public SFXsounds _sfx;
    void Start()
    {

    }

    void Update()
    {

        if (willOpenDoor)
        {
            // door state changed
            if (doorState != lastDoorState)
            {
                lastDoorState = doorState;

                // Removing any running tween first stops an opening tween and a closing tween from
                // both driving the hinge.
                if (doorHinge.GetComponent<iTween>())
                    Destroy(doorHinge.GetComponent<iTween>());

                if (doorState)
                {
                    // open last opened
                    lastOpened = Time.time;

                    iTween.RotateTo(doorHinge, iTween.Hash("rotation", new Vector3(0, 70f, 0), "time", 0.6f, "islocal", true));

                    _sfx.DoorOpen();
                }
                else
                {
                    iTween.RotateTo(doorHinge, iTween.Hash("rotation", new Vector3(0, 0f, 0), "time", 0.6f, "islocal", true));
                }
            }


            // while open, check time
            if (doorState && Time.time - lastOpened > 6f)
            {
                doorState = false;
            }

            // look for player coming closer
            Raycasts();
        }
    }


    void Raycasts()
    {
        float dist = rayLen;
        Vector3 direction = raycastPoint.transform.forward.normalized;
        Vector3 origin = raycastPoint.transform.position;

        // HIT RAYCASTS
        RaycastHit hit;
        Ray forwardRay = new Ray(origin, direction);

        // Does the ray intersect any objects
        if (Physics.Raycast(forwardRay, out hit, dist))
        {
            Debug.DrawRay(origin, direction * hit.distance, Color.green);
        }
        else
        {
            Debug.DrawRay(origin, direction * dist, Color.red);
        }

        // With no hit, hit keeps its default value and hit.collider is null, so the tag check is
        // skipped.
        if (hit.collider && hit.collider.CompareTag("Player"))
        {
            // don't keep firing the default
            if (Time.time - lastOpened > 1f)
                doorState = true;
        }
    }
}

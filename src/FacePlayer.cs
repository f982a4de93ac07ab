/*
 * Turns looker toward player only while this object is closer than payAttentinoDist, keeping
 * looker upright.
 */
using UnityEngine;

public class FacePlayer : MonoBehaviour {

    float playerDist = 0.0f;
    public GameObject looker;
    public GameObject player;
    public float payAttentinoDist = 10.0f;

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {

        playerDist = Vector3.Distance(transform.position, player.transform.position);

        if (playerDist < payAttentinoDist)
        {

            looker.transform.LookAt(player.transform);

            // Zeroes pitch and roll so looker only turns about the vertical axis.
            looker.transform.localEulerAngles = new Vector3(0.0f, looker.transform.localEulerAngles.y, 0.0f);

        }
        
    }
}

using UnityEngine;

public class angleTest : MonoBehaviour {
    public GameObject otherCube;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        // Angle between the two positions seen as vectors from the world origin on the XZ plane,
        // not the heading from one cube to the other.
        float angle = Vector2.SignedAngle(new Vector2(this.transform.position.x, this.transform.position.z), new Vector2(otherCube.transform.position.x, otherCube.transform.position.z));
        print("angle is " + angle);
	}
}

using UnityEngine;

/// <summary>
/// Spins around local Y at rotSpeed degrees per second, phase-shifted by startingOffset; the angle
/// comes from Time.time, so equal settings stay in step.
/// </summary>
public class RotateObject : MonoBehaviour
{
    public float startingOffset;
    public float rotSpeed = 1f;
    // Update is called once per frame
    void Update()
    {
        transform.localEulerAngles = new Vector3(0, Time.time * rotSpeed + startingOffset, 0);
    }
}

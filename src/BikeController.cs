/*
 * Drives a wheel-collider bike from keyboard input on each physics step and keeps its visible
 * wheels, cranks, pedals, handlebar and lean in step with the physics. While riding, the Vertical
 * axis sets motor torque, the Horizontal axis sets steer angle and Shift brakes the axles.
 * Pitching past 80 degrees or holding Space switches to ragdoll mode, which frees the rigidbody
 * and cuts all torque. After 3 seconds, a Space release or any axis input stands the bike upright
 * again. Update only records Space releases for FixedUpdate to consume.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs the left and right wheel colliders of one axle with flags for drive and steering.
/// </summary>
[System.Serializable]
public class AxleInfoDual
{
    public WheelCollider leftWheel;
    public WheelCollider rightWheel;
    public bool motor; // is this wheel attached to motor?
    public bool steering; // does this wheel apply steer angle?
}

public class BikeController : MonoBehaviour
{
    public List<AxleInfoDual> axleInfos;
    public float maxMotorTorque;
    public float maxSteeringAngle;
    public float tiltScale = 1;
    /// <summary>
    /// Crank turn in degrees per unit of speed per second.
    /// </summary>
    public float crankRatio = 100;
    public float brakeForce = 100;
    public float steerValue;
    public float moveSpeed;
    public float maxReverseSpeed = 10;
    
    
    public Rigidbody _rb;
    public bool forceZrotationToZero;

    public GameObject vehicleTiltNull;
    public bool tiltBasedOnSpeed;

    public GameObject frontWheel;
    public GameObject rearWheel;
    public GameObject visualFrontWheel;
    public GameObject visualBackWheel;
    public GameObject kickStand;
    public GameObject kickstandLeg;
    public GameObject handlebarRotation;
    public GameObject pedalPlatformA;
    public GameObject pedalPlatformB;
    public GameObject breakIndicator;
    public GameObject cranks;
    public float crankRotation;
    public bool ragdollMode;
    /// <summary>
    /// Time of the last crash; ragdoll recovery is refused until 3 seconds after it.
    /// </summary>
    public float freezeContolTime;
    public bool reversing;

    float tiltUp;

    // this is a really simple approach to updating wheels
    public void ApplyLocalPositionToVisuals(WheelCollider collider, bool isMotor)
    {
        // Uses the front wheel for steering axles and the rear wheel for motor axles. The left and
        // right colliders of an axle both write to the same transform, so the one passed last
        // wins.
        Transform visualWheel = frontWheel.transform;
        if(isMotor)
        {
            visualWheel = rearWheel.transform;
        }

        

        Vector3 position;
        Quaternion rotation;
        collider.GetWorldPose(out position, out rotation);

        visualWheel.transform.position = position;
        visualWheel.transform.rotation = rotation;
    }

    /// <summary>
    /// Enters ragdoll mode and stamps the time that starts the 3 second recovery wait.
    /// </summary>
    public void Crashed()
    {
        ragdollMode = true;
        freezeContolTime = Time.time;
    }

    bool spaceReleased;

    // A release of Space comes on a rendered frame, which may have no physics step, so it is kept
    // for the next FixedUpdate.
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Space))
        {
            spaceReleased = true;
        }
    }

    public void FixedUpdate()
    {
        tiltUp = this.transform.localEulerAngles.x;
        // localEulerAngles reports 0..360, so 350 becomes -10 here and the ±80 limit works in both
        // directions.
        if (tiltUp > 180)
        {
            tiltUp -= 360;
        }
        if (!ragdollMode && (tiltUp > 80 || tiltUp<-80))
        {
            Crashed();
            print("TILT WAS " + this.transform.localEulerAngles.x +" and it caused the crash");
        }
        // Holding Space crashes the bike on purpose; the ragdoll guard keeps freezeContolTime from
        // being pushed back on every step while Space is still held.
        if (Input.GetKey(KeyCode.Space) && !ragdollMode)
        {
            Crashed();
        }
        breakIndicator.SetActive(false);

        // RAGDOLL CAN ONLY BE ESCAPED FROM BY USING THE SPACEBAR OR BY MOVING
        if (ragdollMode)
        {
            kickStand.SetActive(false);
            _rb.constraints = RigidbodyConstraints.None;
            iTween.RotateUpdate(vehicleTiltNull, iTween.Hash(
                            "rotation", Vector3.zero,
                            "time", 0.5f, "islocal", true));

            foreach (AxleInfoDual axleInfo in axleInfos)
            {
                axleInfo.leftWheel.brakeTorque = 0f;
                axleInfo.leftWheel.motorTorque = 0f;
                axleInfo.rightWheel.brakeTorque = 0f;
                axleInfo.rightWheel.motorTorque = 0f;

                ApplyLocalPositionToVisuals(axleInfo.leftWheel, axleInfo.motor);
                ApplyLocalPositionToVisuals(axleInfo.rightWheel, axleInfo.motor);
            }

            // A Space release counts only if it arrives after the 3 second wait, because
            // spaceReleased is cleared on every ragdoll step. The release of the press that caused
            // the crash is therefore dropped.
            if (Time.time - freezeContolTime > 3f)
            {
                if (spaceReleased ||
                   Input.GetAxis("Vertical") != 0f || Input.GetAxis("Horizontal") != 0f)
                {
                    ragdollMode = false;
                    // Lifted 5 units and given zero pitch and roll, keeping only the heading, so
                    // the bike restarts upright above whatever it fell on.
                    this.transform.position += new Vector3(0, 5, 0);
                    this.transform.eulerAngles = new Vector3(0, this.transform.eulerAngles.y, 0);
                }
            }
            spaceReleased = false;
        }
        else
        {

            // START CONTROL CODE

            float motor = 0f;
            float steering = 0f;

            float breakVehicle = 0f;
            float breakRear = 0f;


            // Shift brakes both steering and motor axles and leaves motor torque at zero, so
            // braking and driving never mix.
            if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
            {
                breakVehicle = 1;
                breakRear = 1;
                print("BREAKING");
                breakIndicator.SetActive(true);
            }
            else
            {
                motor = maxMotorTorque * Input.GetAxis("Vertical");
            }

            steering = maxSteeringAngle * Input.GetAxis("Horizontal");

            // Negative throttle marks reversing, which later turns the cranks backwards.
            reversing = motor < 0;

            foreach (AxleInfoDual axleInfo in axleInfos)
            {
                if (axleInfo.steering)
                {
                    axleInfo.leftWheel.steerAngle = steering;
                    axleInfo.rightWheel.steerAngle = steering;
                    // Releases the front brake only when not braking; otherwise the brake block
                    // below sets it.
                    if(breakVehicle == 0)
                    {
                        axleInfo.leftWheel.brakeTorque = 0f;
                        axleInfo.rightWheel.brakeTorque = 0f;
                    }
                }

                
                if (axleInfo.motor && breakVehicle == 0 && breakRear ==0)
                {
                    
                    axleInfo.leftWheel.brakeTorque = 0f;                    
                    axleInfo.leftWheel.motorTorque = motor;
                    
                    axleInfo.rightWheel.brakeTorque = 0f;
                    axleInfo.rightWheel.motorTorque = motor;
                }
                else
                {
                    axleInfo.leftWheel.motorTorque = 0;
                    axleInfo.rightWheel.motorTorque = 0;
                }

                // Steering axles get the front brake and motor axles the rear brake; with Shift
                // both apply at brakeForce.
                if(breakVehicle != 0 || breakRear!=0)
                {
                    if(breakVehicle==1 && axleInfo.steering)
                    {
                        axleInfo.leftWheel.brakeTorque = brakeForce;
                        axleInfo.rightWheel.brakeTorque = brakeForce;
                    }
                    if(breakRear==1 && axleInfo.motor)
                    {
                        axleInfo.leftWheel.brakeTorque = brakeForce;
                        axleInfo.rightWheel.brakeTorque = brakeForce;
                    }
                }


                if (axleInfo.motor)
                {
                    print("MOTOR VALUE IS " + axleInfo.leftWheel.motorTorque);
                }

                ApplyLocalPositionToVisuals(axleInfo.leftWheel, axleInfo.motor);
                ApplyLocalPositionToVisuals(axleInfo.rightWheel, axleInfo.motor);
            }

            // Replaces all rigidbody constraints with a Z rotation lock and zeroes the roll angle
            // outright on each step.
            if (forceZrotationToZero)
            {
                _rb.constraints = RigidbodyConstraints.FreezeRotationZ;
                gameObject.transform.eulerAngles = new Vector3(gameObject.transform.eulerAngles.x, gameObject.transform.eulerAngles.y, 0);
            }


            // END CONTROL CODE


            moveSpeed = _rb.velocity.magnitude;

            // Now update the visual wheels to the local angle of the actual wheels.
            float lw = frontWheel.transform.localEulerAngles.y;
            // Wraps the collider-driven wheel yaw into 0..360 and drops its roll for the visual
            // front wheel.
            if (lw < 0)
                lw += 360;
            lw %= 360;
            visualFrontWheel.transform.localEulerAngles = new Vector3(frontWheel.transform.localEulerAngles.x, lw, 0);
            visualBackWheel.transform.localEulerAngles = (rearWheel.transform.localEulerAngles);


            // moveSpeed is a magnitude and never negative, so direction comes from reversing. For
            // example, 0.02 s at speed 5 with crankRatio 100 turns the cranks 10 degrees.
            if (!reversing)
            {
                crankRotation += Time.deltaTime * moveSpeed * crankRatio;
                crankRotation %= 360;
            }
            else
            {
                crankRotation -= Time.deltaTime * moveSpeed * crankRatio;
            }
            
            // Backward rotation can go below zero, so it is wrapped back into 0..360 before use.
            if (crankRotation < 0)
                crankRotation += 360;
            crankRotation %= 360;


            cranks.transform.localEulerAngles = new Vector3(crankRotation, 0, 0);
            // Pedal platforms take the opposite angle to cancel the crank turn and stay level.
            pedalPlatformA.transform.localEulerAngles = new Vector3(-crankRotation, 0, 0);
            pedalPlatformB.transform.localEulerAngles = new Vector3(-crankRotation, 0, 0);


            // Handlebar angle comes from the visual wheel yaw in -180..180, folding a wheel pose
            // turned half round back to the front. 170 becomes 350 and then -10, while 190 becomes
            // -170 and then 10.
            steerValue = Mathf.Round(visualFrontWheel.transform.localEulerAngles.y);
            if (steerValue > 180)
            {
                steerValue -= 360;
            }
            if ((steerValue >= 90 || steerValue <= -90))
            {
                steerValue += 180;
            }
            if (steerValue > 180)
            {
                steerValue -= 360;
            }


            handlebarRotation.transform.localEulerAngles = new Vector3(0, steerValue, 0);

        }

        if (tiltBasedOnSpeed && !ragdollMode)
        {
            // Lean follows the last steer value and grows with speed. Steer 10, tiltScale 1 and
            // speed 10 give 10 × 2 = 20 degrees of roll.
            float tilty = steerValue * tiltScale;

            // Below speed 1 the bike rests upright on the kickstand instead of leaning.
            if(moveSpeed<1f && moveSpeed > -1)
            {
                kickStand.SetActive(true);
                kickstandLeg.SetActive(false);
                tilty = 0;
            }
            else
            {
                kickStand.SetActive(false);
                kickstandLeg.SetActive(true);
                tilty *= 1 + moveSpeed * 0.1f;
                
            }

            iTween.RotateUpdate(vehicleTiltNull, iTween.Hash(
                            "rotation", new Vector3(0,0,tilty),
                            "time", 0.5f, "islocal", true));
        }
    }



}

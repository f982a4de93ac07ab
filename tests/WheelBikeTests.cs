/*
 * Tests the wheel-collider bike: arrow keys for torque and steering, left shift for braking, and
 * space or a steep pitch for crashing and recovery. They also cover crank and pedal animation and
 * the wiring of pooled cars. Key presses persist across frames until they are released, so each
 * section releases the keys it pressed. Axle picks the rear axle (motor) or the front axle (no
 * motor).
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WheelBikeTests : GameTest
{
    /// <summary>
    /// Returns the first axle whose motor flag matches; First throws if there is none.
    /// </summary>
    static AxleInfoDual Axle(BikeController b, bool motor) { return b.axleInfos.First(a => a.motor == motor); }

    [Fact]
    public void KeysDriveSteerAndBrakeTheWheelColliders()
    {
        StartGame();
        BikeController bike = scene.bike;
        AxleInfoDual rear = Axle(bike, true), front = Axle(bike, false);

        Input.PressKey(KeyCode.UpArrow);
        Input.PressKey(KeyCode.LeftArrow);
        Engine.Run(0.2f);
        Assert.Equal((bike.maxMotorTorque, 0f), (rear.leftWheel.motorTorque, rear.leftWheel.brakeTorque));
        // Left gives the front wheels minus the maximum steering angle, and Right gives plus it.
        Assert.Equal(-bike.maxSteeringAngle, front.rightWheel.steerAngle);
        Assert.False(bike.breakIndicator.activeSelf);
        Input.ReleaseKey(KeyCode.LeftArrow);
        Input.PressKey(KeyCode.RightArrow);
        Engine.Step();
        Assert.Equal(bike.maxSteeringAngle, front.leftWheel.steerAngle);
        Vector3 pos; Quaternion rot;
        front.leftWheel.GetWorldPose(out pos, out rot);
        // The front wheel model must follow the collider's world pose.
        Assert.Equal(pos, bike.frontWheel.transform.position);
        Assert.True(Quaternion.Angle(rot, bike.frontWheel.transform.rotation) < 0.1f);
        Input.ReleaseKey(KeyCode.RightArrow);

        Input.PressKey(KeyCode.LeftShift);
        Engine.Step();
        Assert.True(bike.breakIndicator.activeSelf);
        // While braking, motor torque is zero and brakeForce acts on both axles; on release, full
        // torque returns because Up is still held.
        Assert.Equal((0f, bike.brakeForce, bike.brakeForce), (rear.leftWheel.motorTorque, rear.rightWheel.brakeTorque, front.leftWheel.brakeTorque));
        Input.ReleaseKey(KeyCode.LeftShift);
        Engine.Step();
        Assert.Equal((bike.maxMotorTorque, 0f, 0f), (rear.leftWheel.motorTorque, rear.leftWheel.brakeTorque, front.leftWheel.brakeTorque));

        // The cranks turn with the speed, the pedals against them.
        float crank = bike.crankRotation;
        bike._rb.velocity = bike.transform.forward * 4f;
        Engine.Step();
        // In one step the crank angle grows by 0.02 * moveSpeed * crankRatio.
        Assert.Equal(crank + 0.02f * bike.moveSpeed * bike.crankRatio, bike.crankRotation, 1);
        // Pedal platform A takes the negated crank angle wrapped into 0 to 360, so a crank of 30
        // gives 330.
        Assert.Equal(Mathf.Repeat(-bike.crankRotation, 360), bike.pedalPlatformA.transform.localEulerAngles.x, 1);
        Input.ReleaseKey(KeyCode.UpArrow);

        // Every car's AiCollider holds its own vehicle.
        foreach (GameObject car in scene.roads.carPool.poolObjects)
            Assert.Same(car.GetComponent<AutoVehicle>(), car.GetComponent<AiCollider>()._brain);
    }

    [Fact]
    public void SpaceOrAFlipCrashesItAndInputSetsItUprightLater()
    {
        StartGame();
        BikeController bike = scene.bike;
        AxleInfoDual rear = Axle(bike, true);
        Input.PressKey(KeyCode.UpArrow);
        Engine.Step();
        Input.PressKey(KeyCode.Space);
        Engine.Step();
        Input.ReleaseKey(KeyCode.UpArrow);
        Assert.True(bike.ragdollMode);
        Assert.Equal(0f, rear.leftWheel.motorTorque);
        // Crashing zeroes the motor torque and clears every rigidbody constraint.
        Assert.Equal(RigidbodyConstraints.None, bike._rb.constraints);

        // Letting go of Space before 3 s leaves it down; after 3 s it comes up 5 units higher.
        Input.ReleaseKey(KeyCode.Space);
        Engine.Run(1f);
        Assert.True(bike.ragdollMode);
        Engine.Run(2.1f);
        bike.transform.eulerAngles = new Vector3(30, 90, 20);
        Vector3 before = bike.transform.position;
        Hold(KeyCode.RightArrow, 0.02f);
        Assert.False(bike.ragdollMode);
        Assert.Equal(before.y + 5, bike.transform.position.y, 1);
        // Recovery keeps only the yaw, so (30, 90, 20) becomes (0, 90, 0).
        Assert.Equal(new Vector3(0, 90, 0), bike.transform.eulerAngles);

        // It falls back onto the track: the collision prints its impact speed.
        Debug.messages.Clear();
        Engine.Run(1.5f);
        string hit = Debug.messages.First(m => m.StartsWith("COLLISION WITH VELOCITY OF "));
        // The prefix "COLLISION WITH VELOCITY OF " is 27 characters long. The rest is parsed with
        // the invariant culture, and the impact speed after the 5-unit lift must fall between 8
        // and 11.
        Assert.InRange(float.Parse(hit.Substring(27), System.Globalization.CultureInfo.InvariantCulture), 8f, 11f);

        // Pitched past 80 degrees it crashes on its own.
        bike.transform.eulerAngles = new Vector3(-85, 90, 0);
        // A pitch of 85 degrees crashes the bike within one step, and the crash logs a TILT WAS
        // message.
        Engine.Step();
        Assert.True(bike.ragdollMode);
        Assert.Contains(Debug.messages, m => m.StartsWith("TILT WAS"));
    }
}

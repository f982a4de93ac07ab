/*
 * Rides the bike with simulated keys and checks momentum, movement, braking, turning, freezing,
 * riding in the air, auto drive, the T key and the close-call graphics. The number ranges rely on
 * the fixed 0.02 s step that the movement check also assumes. Obstacle places a thin box beside
 * the rider, and PassBy removes it after 0.1 s and reports which close-call graphic is showing.
 */
using UnityEngine;
using Xunit;

public class RidingTests : GameTest
{
    /// <summary>
    /// Drops the "KM" suffix before parsing, so "0.00KM" gives 0.
    /// </summary>
    static float Km(TextMesh t) { return float.Parse(t.text.Replace("KM", "")); }

    [Fact]
    public void HoldingUpRidesTurnsAndBrakes()
    {
        StartRiding();
        Assert.Equal("0.00KM", player.kmText.text);
        PutRiderOnMainRoad();
        // PutRiderOnMainRoad already waits half a second, so both wheels should be down before any
        // key is pressed.
        Assert.True(player.frontWheelGrounded && player.rearWheelGrounded);
        float km = Km(player.kmText);
        Input.PressKey(KeyCode.UpArrow);
        Engine.Run(0.5f);
        // Half a second of Up builds 2.5 to 2.7 momentum, while the next half second adds only
        // 0.35 to 0.4, so the gain slows as speed grows.
        Assert.InRange(player.momentum, 2.5f, 2.7f);
        float built = player.momentum;
        Engine.Run(0.5f);
        Assert.InRange(player.momentum - built, 0.35f, 0.4f);
        Vector3 before = player.transform.position, forward = player.transform.forward;
        Engine.Step();
        Vector3 moved = player.transform.position - before;
        // Over one step the flat move must match forward × momentum × topSpeedB × 0.02 to within a
        // millimetre; height is ignored.
        Assert.InRange((new Vector3(moved.x, 0, moved.z) - forward * player.momentum * player.topSpeedB * 0.02f).magnitude, 0, 0.001f);
        Assert.NotEqual("0KM/H", player.speedText.text);
        Assert.True(Km(player.kmText) > km);
        // The power bar's z scale is momentum × 0.1, so momentum 3 gives 0.3.
        Assert.Equal(player.momentum * 0.1f, player.powerBar.transform.localScale.z, 4);

        float m = player.momentum;
        Input.ReleaseKey(KeyCode.UpArrow);
        Input.PressKey(KeyCode.DownArrow);
        Engine.Run(0.2f);
        Assert.True(player.breakIndicator.activeSelf);
        // Braking for 0.2 s takes off 1.55 to 1.65; one more second must leave exactly 0, so
        // momentum stops at zero rather than going negative.
        Assert.InRange(m - player.momentum, 1.55f, 1.65f);
        Engine.Run(1f);
        Assert.Equal(0f, player.momentum);
        Input.ReleaseKey(KeyCode.DownArrow);

        float yaw = player.transform.eulerAngles.y;
        Hold(KeyCode.RightArrow, 0.2f);
        // turnValue rests at 0.5, with right above it and left below it.
        Assert.True(player.turnValue > 0.5f);
        Assert.NotEqual(yaw, player.transform.eulerAngles.y);
        float peak = player.turnValue;
        Engine.Run(0.5f);
        // Half a second after release, turnValue must be back within a tenth of its excess over
        // 0.5; a peak of 0.9 allows at most 0.54.
        Assert.InRange(player.turnValue, 0.5f, 0.5f + (peak - 0.5f) * 0.1f);
        Hold(KeyCode.LeftArrow, 0.2f);
        Assert.True(player.turnValue < 0.5f);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void NoDriveInTheAirOrWhileFrozen()
    {
        StartRiding();
        Hold(KeyCode.UpArrow, 0.5f);
        // A press near the top left opens the settings menu and freezes controls, so holding Up
        // changes neither momentum nor position.
        Press(0.1f, 0.9f);
        Assert.True(player.settingsMenu.activeSelf);
        Vector3 start = player.transform.position;
        float m = player.momentum;
        Hold(KeyCode.UpArrow, 1f);
        Assert.Equal(m, player.momentum);
        Assert.Equal(start, player.transform.position);

        // Clicking close unfreezes controls. Lifting the rider 3 units keeps both wheels off the
        // ground, where Up adds nothing and momentum falls.
        Engine.Click(scene.buttons[SettingsMenu.buttonType.closeMenu].gameObject);
        Assert.False(player.freezeControls);
        player.transform.position += new Vector3(0, 3, 0);
        Hold(KeyCode.UpArrow, 0.4f);
        Assert.False(player.frontWheelGrounded || player.rearWheelGrounded);
        Assert.True(player.momentum < m);
    }

    [Fact]
    public void AutoDriveAndTheEdgeRoadKeys()
    {
        StartRiding();
        // Each 0.02 s hold of A lasts one step and toggles autoDrive; while it is on, momentum
        // builds without Up.
        Hold(KeyCode.A, 0.02f);
        Assert.True(player.autoDrive);
        Engine.Run(0.5f);
        float m = player.momentum;
        Assert.True(m > 0.5f);
        Hold(KeyCode.A, 0.02f);
        Assert.False(player.autoDrive);
        Engine.Run(0.2f);
        Assert.True(player.momentum < m);

        // After T and a second of riding, a ray from one unit above the rider must hit within 2
        // units a collider whose parent carries a TrafficNode.
        Hold(KeyCode.T, 0.02f);
        Engine.Run(1f);
        RaycastHit hit;
        Assert.True(Physics.Raycast(new Ray(player.transform.position + Vector3.up, Vector3.down), out hit, 2f));
        Assert.NotNull(hit.collider.transform.parent.GetComponent<TrafficNode>());
    }

    /// <summary>
    /// The box is 0.1 wide and stands 0.45 to the rider's right for side 1 or left for -1, half a
    /// unit up and turned like the rider; an untagged box keeps its default tag.
    /// </summary>
    GameObject Obstacle(string name, string tag, float side)
    {
        var go = new GameObject(name);
        if (tag != null) go.tag = tag;
        go.transform.position = player.transform.TransformPoint(new Vector3(side * 0.45f, 0.5f, 0));
        go.transform.rotation = player.transform.rotation;
        go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 1f, 1f);
        return go;
    }

    /// <summary>
    /// The plain graphic is checked before the gold one; null means neither is showing.
    /// </summary>
    GameObject PassBy(params GameObject[] obstacles)
    {
        Engine.Run(0.1f);
        foreach (GameObject go in obstacles) Object.Destroy(go);
        Engine.Run(0.1f);
        return player.closeCallGrpahic.activeSelf ? player.closeCallGrpahic : player.closeCallGrpahicGold.activeSelf ? player.closeCallGrpahicGold : null;
    }

    [Fact]
    public void PassingAMustCrashColliderShowsACloseCall()
    {
        StartRiding();
        // One MustCrash-tagged box on one side gives the plain graphic.
        Assert.Same(player.closeCallGrpahic, PassBy(Obstacle("Car", "MustCrash", -1)));
        // The ride's first close call grows to full size.
        Engine.Run(0.6f);
        // It reaches full size within 0.6 s, is still shown 1.5 s after the pass, and is gone by 2
        // s.
        Assert.Equal(Vector3.one, player.closeCallGrpahic.transform.localScale);
        Engine.Run(0.9f);
        Assert.True(player.closeCallGrpahic.activeSelf);
        Engine.Run(0.5f);
        Assert.False(player.closeCallGrpahic.activeSelf);
    }

    [Fact]
    public void BothSidesOrADoorShowTheGoldCloseCall()
    {
        StartRiding();
        // An untagged wall gives no graphic, while MustCrash boxes on both sides give the gold
        // one. The 2 s wait lets that graphic clear before a single untagged object named Door
        // also gives gold.
        Assert.Null(PassBy(Obstacle("Wall", null, -1)));
        Assert.Same(player.closeCallGrpahicGold, PassBy(Obstacle("Car", "MustCrash", -1), Obstacle("Car", "MustCrash", 1)));
        Engine.Run(2f);
        Assert.Same(player.closeCallGrpahicGold, PassBy(Obstacle("Door", null, 1)));
    }
}

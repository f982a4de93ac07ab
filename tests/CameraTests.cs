/*
 * Rides the rider and checks the camera rig against the game clock and simulated taps. Top-right
 * taps step through the views, each with its own zoom multiple. The screen's shape sets the layout
 * scale, side taps move the GUI in landscape only, and an idle rider's view slowly turns. The
 * minimap tracks the rider and the destination.
 */
using UnityEngine;
using Xunit;
using View = CameraRig.cameraViews;

public class CameraTests : GameTest
{
    /// <summary>
    /// Mathf.DeltaAngle gives the shortest signed difference, so yaws of 359 and 1 are 2 degrees
    /// apart, not 358.
    /// </summary>
    static float YawGap(float a, float b) { return Mathf.Abs(Mathf.DeltaAngle(a, b)); }

    [Fact]
    public void RigFollowsTheRiderAndTopRightPressesStepTheViews()
    {
        StartRiding(6);
        CameraRig rig = scene.camRig;
        Transform cam = rig.cam.transform;
        Vector3 start = rig.transform.position;
        // The rider is turned 60 degrees before riding, so the yaw check below only passes if the
        // rig turned with the rider.
        player.transform.eulerAngles = new Vector3(0, player.transform.eulerAngles.y + 60, 0);
        Hold(KeyCode.UpArrow, 1.5f);
        Engine.Run(1.5f);
        float ridden = Vector3.Distance(start, player.transform.position);
        // A rig left at the start point would be a full ride away; this demands it be within half
        // of that.
        Assert.InRange(Vector3.Distance(rig.transform.position, player.transform.position), 0, ridden / 2);
        Assert.InRange(YawGap(rig.transform.eulerAngles.y, player.transform.eulerAngles.y), 0, 10);
        Assert.Equal(View.follow, rig.thisCameraView);
        // The last argument is decimal places: follow view keeps the camera camZoom behind the
        // rig.
        Assert.Equal(-rig.camZoom, cam.localPosition.z, 3);

        // Top right: the next view, at most once per 0.25 s.
        Press(0.8f, 0.9f);
        // This second tap comes within 0.25 s of the first, so it is ignored and the view moves
        // only one step, to far at twice the zoom.
        Press(0.8f, 0.9f);
        Assert.Equal(View.far, rig.thisCameraView);
        Assert.Equal(-rig.camZoom * 2, cam.localPosition.z, 3);
        // Zoom multiples expected after each of the next three taps, ending on farTopDown; the 0.3
        // s waits clear the 0.25 s tap gap.
        float[] zoom = { 4, 1.5f, 5 };
        for (int i = 0; i < 3; i++)
        {
            Engine.Run(0.3f);
            Press(0.8f, 0.9f);
            Assert.Equal(-rig.camZoom * zoom[i], cam.localPosition.z, 3);
        }
        Assert.Equal(View.farTopDown, rig.thisCameraView);
        Assert.Equal(90, rig.camTiltNull.transform.localEulerAngles.x, 1);

        Engine.Run(0.3f);
        Press(0.8f, 0.9f);
        Assert.Equal(View.firstPerson, rig.thisCameraView);
        // First person parents the rig to fpvNull and zeroes both the rig's and the camera's
        // offsets.
        Assert.Same(rig.fpvNull.transform, rig.transform.parent);
        Assert.Equal(Vector3.zero, rig.transform.localPosition);
        Assert.Equal(Vector3.zero, cam.localPosition);

        Engine.Run(0.3f);
        Press(0.8f, 0.9f);
        Assert.Equal(View.follow, rig.thisCameraView);
        // Stepping past first person returns to follow, which unparents the rig again.
        Assert.Null(rig.transform.parent);
        Assert.Equal(-rig.camZoom, cam.localPosition.z, 3);

        // The minimap follows the rider and the destination and turns toward the rider's yaw.
        MinimapCam map = scene.minimap;
        Vector3 p = player.transform.position, d = scene.destination.transform.position;
        // The minimap moves by the rider's world x and z times moveScale; its marker uses
        // destScale and the destination's position.
        Assert.Equal(p.x * map.moveScale, map.transform.localPosition.x, 2);
        Assert.Equal(p.z * map.moveScale, map.transform.localPosition.z, 2);
        Assert.Equal(d.x * map.destScale, map.mapDestMarker.transform.localPosition.x, 3);
        Assert.Equal(d.z * map.destScale, map.mapDestMarker.transform.localPosition.z, 3);
        // Within 5 degrees of looking straight down while yawed to the rider's heading.
        Assert.InRange(Quaternion.Angle(map.transform.rotation, Quaternion.Euler(90, player.transform.eulerAngles.y, 0)), 0, 5);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheScreensShapePicksTheLayoutsScale()
    {
        // 16:9 keeps the plain scale; a 4:3 tablet in portrait and a tall phone in landscape get their own.
        foreach (var (w, h, scale) in new[] { (1280, 720, 1f), (1536, 2048, 1.3283f), (2436, 1125, 1.220237f) })
        {
            Screen.SetResolution(w, h, false);
            StartGame(seconds: 0.1f);
            Assert.Equal(scale, scene.camRig.sliderScaleNull.transform.localScale.x, 4);
        }
    }

    [Fact]
    public void LayoutFollowsTheScreenAndAnIdleViewTurns()
    {
        StartRiding();
        CameraRig rig = scene.camRig;
        Assert.True(rig.landscapeMode);
        // A tap on the left part of a landscape screen puts the GUI on the left and shows the
        // matching background and instructions.
        Press(0.2f, 0.5f);
        Assert.True(rig.guiLeftSide);
        Assert.True(rig.leftBG.activeSelf);
        Assert.True(rig.instructionsLandscapeLeft.activeSelf);
        Press(0.8f, 0.5f);
        Assert.False(rig.guiLeftSide);
        Assert.True(rig.rightBG.activeSelf);
        Assert.True(rig.instructionsLandscapeRight.activeSelf);

        Screen.SetResolution(720, 1280, false);
        // One frame is enough for the rig to see the portrait screen.
        Engine.Step();
        Assert.False(rig.landscapeMode);
        Assert.True(rig.instructionsPortrait.activeSelf);
        Assert.True(rig.guiLeftSide);
        // In portrait the GUI stays on the left even after a right-side tap.
        Press(0.8f, 0.5f);
        Assert.True(rig.guiLeftSide);

        // Idle for over 5 s: the view turns away from the rider's heading, slowly.
        Assert.True(player.idle);
        // Runs to exactly 5 s after the rider went idle, when the view has barely begun to turn.
        Engine.Run(player.idleSince + 5f - Time.time);
        float yaw = player.transform.eulerAngles.y;
        Assert.InRange(YawGap(rig.transform.eulerAngles.y, yaw), 0, 0.5f);
        Engine.Run(3f);
        // Three seconds later the view has turned at least a degree but no more than 3 s at
        // idleRotSpeed.
        Assert.InRange(YawGap(rig.transform.eulerAngles.y, yaw), 1f, 3f * rig.idleRotSpeed);
        Assert.Empty(Engine.exceptions);
    }
}

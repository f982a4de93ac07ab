/*
 * Runs the game clock and checks effects that follow time. Music steps through its tracks in order
 * and stops with its source off. Each sound effect plays its own clip unless muted. Fades, a
 * wake-up scale tween, acid mode, spinners, trails, the destination line, the angle logger and the
 * blinking wrong-way arrow are each checked against the expected value at a given time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectsTests : GameTest
{
    [Fact]
    public void MusicMovesToTheNextTrackAndEffectsPlayTheirClips()
    {
        // Short tracks, so one ends within the test.
        StartGame(configure: s => s.soundtrack.trackList = Enumerable.Range(0, 3).Select(i => AudioClip.Create("Track " + i, 44100, 1, 44100, false)).ToArray());
        SoundtrackAudio music = scene.soundtrack;
        AudioSource source = music._audio;
        int first = System.Array.IndexOf(music.trackList, source.played[0]);
        Assert.True(first >= 0);
        Engine.Run(3.1f);
        int[] order = source.played.Select(c => System.Array.IndexOf(music.trackList, c)).ToArray();
        Assert.True(order.Length >= 4);
        // Each track is followed by the next, wrapping: with three tracks, 2 is followed by 0.
        for (int i = 1; i < order.Length; i++) Assert.Equal((order[i - 1] + 1) % 3, order[i]);
        Assert.Same(music.trackList[music.whichTrack], source.clip);

        // With the source off, 2 s passes with no track change and no new clip played.
        source.enabled = false;
        int track = music.whichTrack, count = source.played.Count;
        Engine.Run(2f);
        Assert.Equal(track, music.whichTrack);
        Assert.Equal(count, source.played.Count);

        // Space crashes the moving rider: the crash clip plays; the other effects play theirs.
        StartRiding();
        SFXsounds sfx = player._sfx;
        // The key stays down, so the rider is moving when space crashes it 2.1 s later.
        Input.PressKey(KeyCode.UpArrow);
        Engine.Run(2.1f);
        Hold(KeyCode.Space, 0.1f);
        Assert.Contains(sfx.soundClips[0], sfx._audioSource.played);
        sfx._audioSource.played.Clear();
        sfx.Honk(); sfx.Gasp(); sfx.BumpSound(); sfx.DoorOpen();
        // Honk plays clip 1, Gasp either clip 2 or 3, then BumpSound and DoorOpen clips 4 and 5.
        Assert.Equal(sfx.soundClips[1], sfx._audioSource.played[0]);
        Assert.Contains(sfx._audioSource.played[1], new[] { sfx.soundClips[2], sfx.soundClips[3] });
        Assert.Equal(new[] { sfx.soundClips[4], sfx.soundClips[5] }, sfx._audioSource.played.Skip(2));
        // Neither the muted Honk nor Crashed on a disabled source adds a clip, so the count stays
        // at 4.
        sfx.disableSFX = true;
        sfx.Honk();
        sfx.disableSFX = false;
        sfx._audioSource.enabled = false;
        sfx.Crashed();
        Assert.Equal(4, sfx._audioSource.played.Count);
    }

    static float Alpha(GameObject go) { return go.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color").a; }

    [Fact]
    public void FadesAndScaleUpsRunOverGameTime()
    {
        StartGame();
        // Closing the start menu starts the fade out: black at once, clear after the delay and 1 s, then off.
        FadeToBlack fadeOut = scene.startingFader.GetComponent<FadeToBlack>();
        // The tap closes the start menu, which starts the fade out.
        Press(0.5f, 0.3f);
        Assert.True(scene.startingFader.activeSelf);
        Assert.Equal(new Color(0, 0, 0, 1), scene.startingFader.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"));
        Engine.Run(fadeOut.delay);
        // The fader stays near black through its delay, is about half clear 0.5 s later and fully
        // clear at 1 s, then turns off within 0.1 s.
        Assert.InRange(Alpha(scene.startingFader), 0.95f, 1f);
        Engine.Run(0.5f);
        Assert.InRange(Alpha(scene.startingFader), 0.3f, 0.7f);
        Engine.Run(0.55f);
        Assert.Equal(0f, Alpha(scene.startingFader), 3);
        Assert.True(scene.startingFader.activeSelf);
        Engine.Run(0.1f);
        Assert.False(scene.startingFader.activeSelf);

        // A crash turns the fade in on 1.5 s later: clear at once, black 1 s on.
        Engine.Run(1.5f);
        Hold(KeyCode.Space, 0.02f);
        // 1.52 s after the crash the fade in is on and nearly clear; one second later it is black.
        Engine.Run(1.52f);
        Assert.True(scene.fadeIn.activeSelf);
        Assert.InRange(Alpha(scene.fadeIn), 0f, 0.1f);
        Engine.Run(1f);
        Assert.Equal(1f, Alpha(scene.fadeIn), 3);

        // The close-call graphic grows from nothing after its delay.
        ScaleUpOnWake scale = player.closeCallGrpahic.GetComponent<ScaleUpOnWake>();
        player.closeCallGrpahic.SetActive(false);
        // Turning it off and on again wakes it, which restarts the grow from zero scale.
        player.closeCallGrpahic.SetActive(true);
        Assert.Equal(Vector3.zero, player.closeCallGrpahic.transform.localScale);
        Engine.Run(scale.delayTime);
        Assert.Equal(Vector3.zero, player.closeCallGrpahic.transform.localScale);
        Engine.Run(scale.tweenTime / 2);
        // Halfway through tweenTime the scale is somewhere between 0.2 and 0.8.
        Assert.InRange(player.closeCallGrpahic.transform.localScale.x, 0.2f, 0.8f);
        // Woken again while it grows, it starts over from nothing.
        player.closeCallGrpahic.SetActive(false);
        player.closeCallGrpahic.SetActive(true);
        Assert.Equal(Vector3.zero, player.closeCallGrpahic.transform.localScale);
        // Delay plus tweenTime plus 0.05 s leaves the graphic exactly at full size.
        Engine.Run(scale.delayTime + scale.tweenTime + 0.05f);
        Assert.Equal(Vector3.one, player.closeCallGrpahic.transform.localScale);
    }

    [Fact]
    public void AcidModeCloudsSpinnersTrailsAndLinesFollowTime()
    {
        StartGame();
        Camera cam = scene.camRig.cam.GetComponent<Camera>();
        CloudAnimation clouds = player.acidMode.GetComponent<CloudAnimation>();
        player.ToggleAcidMode();
        Engine.Run(0.5f);
        Assert.True(player.acidMode.activeSelf);
        // Acid mode stops clearing the camera, cuts the far plane to 50 and thickens fog;
        // switching it off restores 750 and 0.0017 and resets the cloud offset.
        Assert.Equal((CameraClearFlags.Nothing, 50f, 0.045f), (cam.clearFlags, cam.farClipPlane, RenderSettings.fogDensity));
        Assert.Equal(clouds.dir * Time.time, clouds.cloduMat.GetTextureOffset("_MainTex"));
        player.ToggleAcidMode();
        Assert.False(player.acidMode.activeSelf);
        Assert.Equal((CameraClearFlags.SolidColor, 750f, 0.0017f), (cam.clearFlags, cam.farClipPlane, RenderSettings.fogDensity));
        Assert.Equal(Vector2.zero, clouds.cloduMat.GetTextureOffset("_MainTex"));

        RotateObject spin = scene.minimap.destinationMarker.GetComponent<RotateObject>();
        // Mathf.Repeat wraps the angle into 0 to 360: 370 degrees reads as 10.
        Assert.Equal(Mathf.Repeat(Time.time * spin.rotSpeed + spin.startingOffset, 360), spin.transform.localEulerAngles.y, 1);

        // The rear skid trail was on from the start; the glow trail starts when switched on.
        Assert.Equal((Time.time - 0.25f) * 1.05f, player.rearSkidMark.GetComponent<TireSkid>().trail.time, 1);
        TrailLength glow = scene.countryside.glowTrail.GetComponent<TrailLength>();
        glow.finalLength = 2;
        glow.gameObject.SetActive(true);
        Assert.Equal(0f, glow.trail.time);
        Engine.Run(1.25f);
        // The glow trail reads 0.9 at 1.25 s and stops at finalLength.
        Assert.Equal(0.9f, glow.trail.time, 1);
        Engine.Run(5f);
        Assert.Equal(2f, glow.trail.time);
        Assert.Equal(5f, player.rearSkidMark.GetComponent<TireSkid>().trail.time);

        // The menu line stands on the rider and reaches the destination, level.
        Transform line = player.menuLineA.transform, target = scene.destination.transform;
        // The line starts at the rider's x and z, is scaled to the destination's distance, and
        // points at it while staying level.
        Assert.Equal((player.transform.position.x, player.transform.position.z), (line.position.x, line.position.z));
        Assert.Equal(Vector3.Distance(line.position, target.position), line.localScale.z, 2);
        Vector3 flat = target.position - line.position;
        flat.y = 0;
        Assert.True(Vector3.Angle(line.forward, flat) < 0.5f);
        Assert.Equal(0f, line.eulerAngles.x);

        scene.angleTestObject.GetComponent<angleTest>().enabled = true;
        Engine.Step();
        // Enabling angleTest for a frame logs the angle it measures.
        Assert.Equal("angle is 90", Debug.messages.Last());
    }

    [Fact]
    public void TheWrongWayArrowBlinks()
    {
        StartRiding();
        PutRiderOnMainRoad();
        // If the rider isn't already facing the wrong way, it is turned to yaw 180 and given half
        // a second.
        if (!player.wrongWayGraphic.activeSelf)
        {
            player.transform.eulerAngles = new Vector3(0, 180, 0);
            Engine.Run(0.5f);
        }
        Assert.True(player.wrongWayGraphic.activeSelf);
        flashing blink = player.wrongWayGraphic.GetComponent<flashing>();
        bool seenOn = false, seenOff = false;
        for (int i = 0; i < 60; i++)
        {
            Engine.Step();
            // The arrow shows when the whole part of time times flashSpeed is odd: at flashSpeed
            // 4, 1.3 s gives 5, so it is on.
            bool on = (int)(Time.time * blink.flashSpeed) % 2 == 1;
            Assert.Equal(on, blink._meshRend.enabled);
            seenOn |= on; seenOff |= !on;
        }
        // Sixty steps must include both a shown and a hidden frame.
        Assert.True(seenOn && seenOff);
    }
}

/*
 * Checks the rider's outfit and the look of parked, moving and bicycle vehicles in a running
 * scene. AssertDressed and AssertOnly hold the outfit rules: every colour comes from the scene's
 * palette, exactly one object is active in each style slot, and the body, bike and hair materials
 * carry the chosen colours. The first test redresses the rider through the middle mouse button,
 * the changeSetting and randomizeAppearance flags and direct field edits, checking the rules after
 * each step. The second test finds parked vehicles through the road-piece pools and switches one
 * off and on to make it pick again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LooksTests : GameTest
{
    /// <summary>
    /// Each colour must be one of the palette's entries, and any hat forces helmetHair. The body's
    /// shared materials must hold skin, shirt, pants and shoes in that order. Material slot 4 of
    /// the bike mesh and slot 3 of the fork mesh must carry the bike colour.
    /// </summary>
    static void AssertDressed(OutfitCustomizer o, ColourSet palette)
    {
        Assert.Contains(o.skinColor, palette.skinColours);
        Assert.Contains(o.hairColor, palette.hairColours);
        Assert.Contains(o.shirtColor, palette.shirtColours);
        Assert.Contains(o.pantsColor, palette.pantsColours);
        Assert.Contains(o.shoesColor, palette.shoesColours);
        Assert.Contains(o.bikeColor, palette.bikeColours);
        if (o.currentHat != OutfitCustomizer.HatStyles.none) Assert.Equal(OutfitCustomizer.HairStyles.helmetHair, o.currentHair);
        AssertOnly(o.hairStyleObjects, (int)o.currentHair);
        AssertOnly(o.glassesObjects, (int)o.currentGlasses);
        AssertOnly(o.facialHairObjects, (int)o.currentFacialhair);
        AssertOnly(o.hatObjects, (int)o.currentHat);
        Color[] body = o._playerBody.sharedMaterials.Select(m => m.GetColor("_Color")).ToArray();
        Assert.Equal(new[] { o.skinColor, o.shirtColor, o.pantsColor, o.shoesColor }, body);
        Assert.Equal(o.bikeColor, o.bikemeshObject.sharedMaterials[4].GetColor("_Color"));
        Assert.Equal(o.bikeColor, o.forkMeshObject.sharedMaterials[3].GetColor("_Color"));
        Assert.Equal(o.hairColor, o.hairStyleObjects[(int)o.currentHair].GetComponent<Renderer>().sharedMaterial.GetColor("_Color"));
    }

    /// <summary>
    /// The index must fit the array, then each part must be active exactly when its index is the
    /// chosen one, so none or two active fails. With chosen 2 of four parts, parts 0, 1 and 3 must
    /// be off.
    /// </summary>
    static void AssertOnly(GameObject[] parts, int chosen)
    {
        Assert.InRange(chosen, 0, parts.Length - 1);
        for (int i = 0; i < parts.Length; i++) Assert.Equal(i == chosen, parts[i].activeSelf);
    }

    /// <summary>
    /// The key joins the four styles with three of the colours, so the HashSet below counts
    /// distinct looks; two outfits differing only in hair, pants or shoe colour count as one.
    /// </summary>
    static string Look(OutfitCustomizer o) { return $"{o.currentHair} {o.currentGlasses} {o.currentFacialhair} {o.currentHat} {o.skinColor} {o.shirtColor} {o.bikeColor}"; }

    [Fact]
    public void TheMiddleButtonRedressesTheRiderAndHandEditsApplyNextFrame()
    {
        StartRiding();
        OutfitCustomizer outfit = player._ragdollController.GetComponent<OutfitCustomizer>();
        AssertDressed(outfit, scene.colours);

        // The starting look is counted too, so six looks at most are collected and more than three
        // are required, which leaves room for repeats.
        var looks = new HashSet<string> { Look(outfit) };
        for (int i = 0; i < 4; i++)
        {
            // Mouse button 2 is held for one step and released, the same pattern Press uses for
            // button 0.
            Input.PressMouse(2, 100, 100);
            Engine.Step();
            Input.ReleaseMouse(2);
            Engine.Step();
            AssertDressed(outfit, scene.colours);
            looks.Add(Look(outfit));
        }
        // Both flags are set by hand and take effect on the next step.
        player.changeSetting = true;
        Engine.Step();
        AssertDressed(outfit, scene.colours);
        looks.Add(Look(outfit));
        outfit.randomizeAppearance = true;
        Engine.Step();
        AssertDressed(outfit, scene.colours);
        looks.Add(Look(outfit));
        Assert.True(looks.Count > 3);

        // The hair takes its colour on a copy of its own, not on the prefab's shared material.
        GameObject prefabHair = player.avatarPool.prefab.GetComponent<OutfitCustomizer>().hairStyleObjects[(int)outfit.currentHair];
        Assert.NotSame(prefabHair.GetComponent<Renderer>().sharedMaterial, outfit.hairStyleObjects[(int)outfit.currentHair].GetComponent<Renderer>().sharedMaterial);

        // With the hat cleared, the hair choice stands; one step later the chosen objects are
        // active and the shirt colour sits in body material slot 1.
        outfit.currentHat = OutfitCustomizer.HatStyles.none;
        outfit.currentHair = OutfitCustomizer.HairStyles.longPonytail;
        outfit.currentGlasses = OutfitCustomizer.GlassesStyles.sunglasses;
        outfit.shirtColor = new Color(1, 0, 1);
        Engine.Step();
        Assert.True(outfit.hairStyleObjects[(int)OutfitCustomizer.HairStyles.longPonytail].activeSelf);
        Assert.True(outfit.glassesObjects[(int)OutfitCustomizer.GlassesStyles.sunglasses].activeSelf);
        Assert.Equal(new Color(1, 0, 1), outfit._playerBody.sharedMaterials[1].GetColor("_Color"));

        // Setting a hat overrides the ponytail chosen above: on the next step the hair becomes
        // helmetHair.
        outfit.currentHat = OutfitCustomizer.HatStyles.bikeHelmet;
        Engine.Step();
        Assert.Equal(OutfitCustomizer.HairStyles.helmetHair, outfit.currentHair);
        AssertOnly(outfit.hairStyleObjects, (int)OutfitCustomizer.HairStyles.helmetHair);
        // Engine.exceptions collects what was thrown during the steps, so an empty list means the
        // redressing ran without errors.
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void VehiclesPickAMeshAndVansMoveTheirDoor()
    {
        StartRiding();
        // The extra three seconds on the main road give the road pieces and their parked cars time
        // to appear.
        PutRiderOnMainRoad();
        Engine.Run(3f);
        var parked = new List<RandomizeVehicleMesh>();
        // Null slots in roadPiecePools are skipped; only parked cars active in the hierarchy are
        // kept.
        foreach (ObjectPool pool in scene.roads.roadPiecePools.Where(p => p != null))
            foreach (GameObject piece in pool.poolObjects)
                foreach (GameObject car in piece.GetComponent<TrafficNode>().parkingVehicles)
                    if (car.activeInHierarchy) parked.Add(car.GetComponent<RandomizeVehicleMesh>());
        Assert.NotEmpty(parked);
        // Each time a parked car is switched on it picks again.
        RandomizeVehicleMesh v = parked[0];
        // Turning the object off and on again is what makes it pick a new mesh, 30 times over.
        var picked = new HashSet<int>();
        for (int i = 0; i < 30; i++)
        {
            v.gameObject.SetActive(false);
            v.gameObject.SetActive(true);
            picked.Add(v.currentMesh);
            Assert.InRange(v.currentMesh, 0, v.vehicleMeshes.Length - 1);
            Assert.Same(v.vehicleMeshes[v.currentMesh], v.vehicleMesh.mesh);
            Assert.Same(v.vehicleDoors[v.currentMesh], v.doorMesh.mesh);
            // The door's parent z depends on the mesh group: index 7 or above gives -0.1069, index
            // 6 or below gives -0.0724, compared to 4 decimals.
            Assert.Equal(v.currentMesh > 6 ? -0.1069f : -0.0724f, v.doorMesh.transform.parent.localPosition.z, 4);
        }
        // Over 30 picks both groups must come up at least once.
        Assert.Contains(picked, m => m > 6);
        Assert.Contains(picked, m => m <= 6);

        List<AutoVehicle> cars = scene.roads.carPool.poolObjects.Where(c => c.activeSelf).Select(c => c.GetComponent<AutoVehicle>()).ToList();
        Assert.NotEmpty(cars);
        foreach (AutoVehicle car in cars)
            Assert.Same(car.vehicleMeshes[car.currentMesh], car.vehicleMesh.GetComponent<MeshFilter>().mesh);
        // Active bikes must show a mesh that is not among their vehicleMeshes entries.
        foreach (GameObject bike in scene.roads.bikePool.poolObjects.Where(c => c.activeSelf))
        {
            AutoVehicle b = bike.GetComponent<AutoVehicle>();
            Assert.DoesNotContain(b.vehicleMesh.GetComponent<MeshFilter>().mesh, b.vehicleMeshes);
        }
    }
}

/*
 * Drives checkpoints by moving trigger objects onto the rider. Reaching the destination raises the
 * level, logs an analytics event, moves the spawn point to the old destination, picks a new story
 * lot and types a completion message. Also checks the five-second repeat guard, the quest giver,
 * quitting by riding away on level one, and the end of the story at level ten.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class CheckpointTests : GameTest
{
    /// <summary>Steps a frame with a collider 100 units above the rider, then moves it onto the rider and steps another.</summary>
    void Touch(GameObject target)
    {
        // Starting 100 units up and then moving onto the rider means the second step sees a fresh
        // overlap rather than one present from the first frame.
        target.transform.position = player.transform.position + new Vector3(0, 100, 0);
        Engine.Step();
        target.transform.position = player.transform.position;
        Engine.Step();
    }

    [Fact]
    public void TouchingTheDestinationOpensSectionTwo()
    {
        StartRiding();
        Engine.Run(3f);
        CityMaker city = scene.city;
        int oldIndex = city.destinationIndex, stories = city.storySpawnLocations.Count;
        Vector3 oldDestination = city.destinationPos;
        // Touch takes two 0.02 s steps, so the hit lands 0.04 s from now; the event's
        // timeSinceSpawn must match this to 3 places.
        float sinceSpawn = Time.time + 0.04f - player.spawnTime;
        // The start menu's blank text was typed out at once, which showed this already.
        GameObject done = player.menuText.GetComponent<DialogueText>().showOnComplete;
        // Hidden here so the checks below show it comes back only once the new text is fully
        // typed.
        done.SetActive(false);
        Touch(scene.destination);

        Assert.Equal(2, player.currentLevel);
        IDictionary<string, object> report = AnalyticsEvent.events.Find(e => e.Key == "reached_checkpoint").Value;
        Assert.Equal(1, report["checkpointNumber"]);
        Assert.Equal(sinceSpawn, (float)report["timeSinceSpawn"], 3);
        // The old destination becomes the spawn point and its index the starting one; the new
        // destination is taken out of the story lots, which shrink by one.
        Assert.Equal(oldDestination, city.spawnPoint);
        Assert.Equal(oldIndex, city.startingSpawnIndex);
        Assert.NotEqual(oldIndex, city.destinationIndex);
        Assert.Equal(stories - 1, city.storySpawnLocations.Count);
        Assert.DoesNotContain(city.destinationIndex, city.storySpawnLocations);
        // The destination marker sits one unit off the chosen lot in x and z.
        Assert.Equal(city.spawnedObjects[city.destinationIndex].transform.position + new Vector3(1, 0, 1), scene.destination.transform.position);
        Assert.True(scene.startMenu.activeSelf);
        Assert.Equal("Section 2", player.levelText.text);

        string text = player.menuText.GetComponent<DialogueText>().currentDialogueText;
        Assert.StartsWith("Completed section in", text);
        Engine.Run(1f);
        // At about 0.12 s per character, 1 s types roughly 8 characters, hence a range of 8 to 10.
        Assert.InRange(player.menuText.text.Length, 8, 10);
        Assert.StartsWith(player.menuText.text, text);
        Assert.False(done.activeSelf);
        Engine.Run(text.Length * 0.12f);
        Assert.Equal(text, player.menuText.text);
        Assert.True(done.activeSelf);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ASecondTouchWithinFiveSecondsCountsNothingAndTheQuestGiverStartsTheQuest()
    {
        StartRiding();
        Engine.Run(3f);
        CityMaker city = scene.city;
        int first = city.destinationIndex, stories = city.storySpawnLocations.Count;
        Touch(scene.destination);
        Vector3 destination = city.destinationPos;
        int second = city.destinationIndex;
        // 4.5 s plus Touch's steps is still under five seconds, so this touch changes neither the
        // level nor the destination.
        Engine.Run(4.5f);
        Touch(scene.destination);
        Assert.Equal(2, player.currentLevel);
        Assert.Equal(destination, city.destinationPos);
        Engine.Run(0.5f);
        Touch(scene.destination);
        // Another 0.5 s pushes past five seconds, and this counted touch takes the level from 2 to
        // 4.
        Assert.Equal(4, player.currentLevel);
        // The grid refresh after a checkpoint keeps the story's lots: the next one is new.
        Engine.Run(0.5f);
        // Half a second later the grid refresh has run; the new destination differs from both
        // earlier ones and the story lots are down by two.
        Assert.DoesNotContain(city.destinationIndex, new[] { first, second });
        Assert.Equal(second, city.startingSpawnIndex);
        Assert.Equal(stories - 2, city.storySpawnLocations.Count);

        // Touching the quest giver starts the quest and hides the quest giver.
        Touch(scene.questGiver);
        Assert.True(player.onQuest);
        Assert.False(scene.questGiver.activeSelf);
    }

    [Fact]
    public void RidingFarAwayOnLevelOneQuitsTheJob()
    {
        StartRiding();
        // A point 1.25 times startingWorkDistance from the destination along x.
        Vector3 away = scene.city.destinationPos + new Vector3(player.startingWorkDistance * 1.25f, 0, 0);
        player.currentLevel = 2;
        player.transform.position = away;
        Engine.Step();
        // On level 2 being far away does nothing; only level 1 quits the job.
        Assert.False(player.quitYourJob);

        player.currentLevel = 1;
        Engine.Step();
        Assert.True(player.quitYourJob);
        Assert.False(scene.destination.activeSelf);
        // After quitting, the traffic caps are 40 vehicles, 25 bicycles and 15 people.
        Assert.Equal(new[] { 40, 25, 15 }, new[] { scene.roads.maxVehicles, scene.roads.maxBicycles, scene.roads.maxHumans });
    }

    [Fact]
    public void LevelTenEndsTheStory()
    {
        StartRiding();
        Engine.Run(3f);
        // One counted touch from level 8 ends on level 10, which finishes the story.
        player.currentLevel = 8;
        Touch(scene.destination);
        Engine.Run(1f);
        Assert.Equal(10, player.currentLevel);
        Assert.True(player.finishedStory);
        Assert.True(player.suggestWebStore.activeSelf);
        Assert.False(scene.destination.activeSelf);
        Assert.False(player.menuLineA.activeSelf || player.menuLineB.activeSelf || player.camRig.pointerArrow.activeSelf);
        float clock = scene.timeOfDay.dayTime;
        Engine.Run(1f);
        // The day clock keeps running after the story ends.
        Assert.True(scene.timeOfDay.dayTime > clock);
    }
}

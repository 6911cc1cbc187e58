/*
 * Runs each test against a fresh save folder and checks which missions open by level reached and
 * stars held, how stars and medals follow from the reward bits, and that the real-time refill
 * stops at 10 lives.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The profile's rules: missions open by level and stars, stars come from the reward bits, and the
/// fuel timer stops at 10.
/// </summary>
public class ProfileTests
{
    /// <summary>
    /// Points saving at a new GUID-named temp folder and loads from it, so no earlier test's
    /// progress carries over.
    /// </summary>
    static void NewFolder()
    {
        Engine.DataFolder = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));
        User.Load(true);
    }

    [Fact]
    public void MissionOpensByLevelReachedAndStarsOwned()
    {
        NewFolder();
        Assert.True(User.IsMissionUnlocked(1));
        Assert.False(User.IsMissionUnlocked(2));

        User.ActLevel = 10;
        int needed = GameSettings.GetMission(10).unlockCondition.stars;
        Assert.True(needed > 0);
        // Mission 10 also needs stars, and none are held yet.
        Assert.True(User.IsMissionUnlocked(5));
        Assert.False(User.IsMissionUnlocked(10));

        // A reward of 7 sets all three bits, so three stars a mission; the loop stops once stars
        // reach the requirement.
        for (int level = 2; level < 10 && User.CollectedStars < needed; level++)
            User.Missionrewards[level] = 7;
        Assert.True(User.IsMissionUnlocked(10));
        Assert.False(User.IsMissionUnlocked(11));
    }

    [Fact]
    public void StarsAndMedalsComeFromTheRewardBits()
    {
        NewFolder();
        User.Missionrewards[2] = 1;
        User.Missionrewards[3] = 1 | 4;
        User.Missionrewards[4] = 1 | 2 | 4;
        // Each set bit counts one star: 1 + 2 + 3 = 6.
        Assert.Equal(6, User.CollectedStars);
        Assert.Equal(Mission.eMedal.Silver, User.GetMedal(3));
        Assert.Equal(Mission.eMedal.Gold, User.GetMedal(4));
        Assert.Equal(Mission.eMedal.None, User.GetMedal(5));
    }

    [Fact]
    public void FuelRefillStopsAtTen()
    {
        Engine.Reset();
        NewFolder();
        Engine.FrameTime = 10f; // ten seconds of real time a frame
        Time.timeScale = 0f;    // the timer runs on real time
        User.Lifes = 9;
        new GameObject("TimeManager").AddComponent<TimeManager>();

        // One refill period spans (int)(RefillSeconds / 10) frames; four periods run, but from 9
        // lives only one refill lands, and the counter rests full.
        Engine.Frames(4 * (int)(TimeManager.RefillSeconds / Engine.FrameTime));
        Assert.Equal(10, User.Lifes);
        Assert.Equal(TimeManager.RefillSeconds, TimeManager.Instance.Counter);
        // Restores the default frame time so later tests don't run with ten-second frames.
        Engine.Reset();
        Engine.FrameTime = 1f / 30f;
    }
}

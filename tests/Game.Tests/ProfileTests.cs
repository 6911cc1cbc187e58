using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The profile's rules: it survives a restart, missions open by level and stars, stars come from the reward
/// bits, coins are not overspent, and fuel refills on the timer up to 10.
/// </summary>
public class ProfileTests
{
    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));
        Engine.DataFolder = folder;
        User.Load(true);
        return folder;
    }

    [Fact]
    public void ProfileSurvivesSaveAndRestart()
    {
        Engine.Reset();
        string folder = NewFolder();
        User.coins = 1234;
        User.Lifes = 4;
        User.ActLevel = 7;
        User.Missionrewards[5] = 3;
        User.CompleteMission(5, 95f);
        User.RegisterDogtag(5, 2);
        User.BuyHelicopter(HelicopterInfo.eType.Hind);
        Localization.Instance.ChangeNextLanguage();
        User.Save(true);

        NewFolder(); // another install: a fresh profile
        Assert.Equal(0, User.coins);
        Assert.False(User.isHelicopterOwned(HelicopterInfo.eType.Hind));

        Engine.DataFolder = folder; // back to the first one, read from its file
        User.Load(false);
        Assert.Equal(1234, User.coins);
        Assert.Equal(4, User.Lifes);
        Assert.Equal(7, User.ActLevel);
        Assert.Equal(3, User.Missionrewards[5]);
        Assert.Equal(95f, User.GetMissionTime(5));
        Assert.Equal(1, User.GetFoundDogtags(5));
        Assert.True(User.isHelicopterOwned(HelicopterInfo.eType.Hind));
        Assert.Equal(Localizables.Language.eLanguage.French, Localization.Instance.CurrentLanguageId);
        Assert.Contains("\"coins\":1234", PlayerPrefs.GetString("saveData"));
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
        Assert.True(User.IsMissionUnlocked(5));
        Assert.False(User.IsMissionUnlocked(10));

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
        Assert.Equal(6, User.CollectedStars);
        Assert.Equal(Mission.eMedal.Silver, User.GetMedal(3));
        Assert.Equal(Mission.eMedal.Gold, User.GetMedal(4));
        Assert.Equal(Mission.eMedal.None, User.GetMedal(5));
    }

    [Fact]
    public void SpendCoinsRefusesWhenShortAndLeavesCoinsAlone()
    {
        NewFolder();
        User.coins = 100;
        Assert.False(User.SpendCoins(User.LifePrice));
        Assert.Equal(100, User.coins);
        Assert.True(User.SpendCoins(60));
        Assert.Equal(40, User.coins);
    }

    [Fact]
    public void FuelRefillsOnTheTimerAndStopsAtTen()
    {
        Engine.Reset();
        NewFolder();
        Engine.FrameTime = 10f; // ten seconds of real time a frame
        Time.timeScale = 0f;    // the timer runs on real time
        User.Lifes = 8;
        new GameObject("TimeManager").AddComponent<TimeManager>();

        int unit = (int)(TimeManager.RefillSeconds / Engine.FrameTime);
        Engine.Frames(unit - 2);
        Assert.Equal(8, User.Lifes);
        Engine.Frames(4);
        Assert.Equal(9, User.Lifes);
        Engine.Frames(unit);
        Assert.Equal(10, User.Lifes);
        Engine.Frames(3 * unit);
        Assert.Equal(10, User.Lifes);
        Assert.Equal(TimeManager.RefillSeconds, TimeManager.Instance.Counter);
        Engine.Reset();
        Engine.FrameTime = 1f / 30f;
    }
}

/*
 * Passes every sign-in, achievement and leaderboard call straight to the static SignIn service,
 * and adds nothing except turning enum values into their member names.
 */
using Services;

namespace LS.P31
{
    /// <summary>Sign-in with achievements and leaderboards.</summary>
    public class SocialPlugin
    {
        public bool IsLoggedIn()
        {
            return SignIn.SignedIn;
        }

        public void Login()
        {
            SignIn.Login();
        }

        public void Logout()
        {
            SignIn.Logout();
        }

        public void ReportAchievement(eAchievement achievement, float percent)
        {
            // The achievement goes out under its enum member name, so renaming a member of
            // eAchievement changes the ID that SignIn receives.
            SignIn.ReportAchievement(achievement.ToString(), percent);
        }

        public void SubmitScore(eLeaderboard leaderboard, long score)
        {
            SignIn.SubmitScore(leaderboard.ToString(), score);
        }

        public void ShowAchievements()
        {
            SignIn.ShowAchievements();
        }

        public void ShowLeaderboards()
        {
            SignIn.ShowLeaderboards();
        }
    }
}

// Stand-in for the sign-in/achievements/leaderboards service (not a real one): starts signed out, Login and Logout
// switch that; achievements and scores sent while signed in are kept; the "show" screens print what is kept.
using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    public static class SignIn
    {
        public static bool SignedIn;
        public static readonly Dictionary<string, float> Achievements = new Dictionary<string, float>();
        public static readonly Dictionary<string, List<long>> Scores = new Dictionary<string, List<long>>();

        public static void Login()
        {
            SignedIn = true;
        }

        public static void Logout()
        {
            SignedIn = false;
        }

        public static void ReportAchievement(string id, float percent)
        {
            float old;
            if (SignedIn && (!Achievements.TryGetValue(id, out old) || percent > old))
            {
                Achievements[id] = percent;
            }
        }

        public static void SubmitScore(string board, long score)
        {
            if (!SignedIn)
            {
                return;
            }
            if (!Scores.ContainsKey(board))
            {
                Scores[board] = new List<long>();
            }
            Scores[board].Add(score);
        }

        public static void ShowAchievements()
        {
            foreach (KeyValuePair<string, float> a in Achievements)
            {
                Debug.Log("achievement " + a.Key + ": " + a.Value + "%");
            }
        }

        public static void ShowLeaderboards()
        {
            foreach (KeyValuePair<string, List<long>> s in Scores)
            {
                Debug.Log("leaderboard " + s.Key + ": " + string.Join(", ", s.Value));
            }
        }
    }
}

// Stand-in for Google Play Games: never signed in; achievement reports are recorded and printed.
using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static List<(string id, double progress)> reported = new List<(string, double)>();
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration c) { }
        public static PlayGamesPlatform Activate() { return Instance; }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reported.Add((achievementID, progress));
            Console.WriteLine("GOOGLE PLAY achievement " + achievementID + " " + progress);
            callback?.Invoke(false);
        }
    }
}

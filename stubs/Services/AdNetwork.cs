// Stand-in for the video/interstitial ad network (not a real one): no video, fullscreen ad or offerwall is available
// unless a test sets it so; a shown video then reports finished, and showing uses the ad up.
using System;

namespace Services
{
    public static class AdNetwork
    {
        public static bool VideoAvailable, FullscreenAvailable, OfferwallAvailable;
        public static string AppKey;
        public static string[] AdUnits = new string[0];
        public static int FullscreenShown, FullscreenRequests;

        public static void Init(string appKey, string[] adUnits)
        {
            AppKey = appKey;
            AdUnits = adUnits;
        }

        /// <summary>Answers later with finished, or cancelled when no video was there to show.</summary>
        public static void ShowVideo(Action finished, Action cancelled)
        {
            bool shown = VideoAvailable;
            VideoAvailable = false;
            ServiceCallbacks.Post(shown ? finished : cancelled);
        }

        public static void ShowFullscreen()
        {
            if (FullscreenAvailable)
            {
                FullscreenAvailable = false;
                FullscreenShown++;
            }
        }

        /// <summary>Asks for an interstitial; no ad fills the request here.</summary>
        public static void RequestFullscreen()
        {
            FullscreenRequests++;
        }
    }
}

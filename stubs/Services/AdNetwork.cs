// Stand-in for the video/interstitial ad network (not a real one): no video, fullscreen ad or offerwall is available
// unless a test sets it so; a shown video then reports finished, and showing uses the ad up.
using System;

namespace Services
{
    public static class AdNetwork
    {
        public static bool VideoAvailable, FullscreenAvailable, OfferwallAvailable;

        /// <summary>Answers later with finished, or cancelled when no video was there to show.</summary>
        public static void ShowVideo(Action finished, Action cancelled)
        {
            bool shown = VideoAvailable;
            VideoAvailable = false;
            ServiceCallbacks.Post(shown ? finished : cancelled);
        }

        public static void ShowFullscreen()
        {
            FullscreenAvailable = false;
        }

        /// <summary>Asks for an interstitial; no ad fills the request here.</summary>
        public static void RequestFullscreen()
        {
        }
    }
}

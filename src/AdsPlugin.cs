/*
 * Puts an instance API over the static AdNetwork service: availability checks read its flags, show
 * calls pass straight through, and a video's finish or cancel is passed on as this object's
 * events.
 */
using System;
using Services;

namespace LS.P31
{
    /// <summary>The ads: rewarded videos, interstitials (fullscreen) and the offerwall.</summary>
    public class AdsPlugin
    {
        public event Action OnVideoFinished;
        public event Action OnVideoCancelled;
        public event Action<int> OnVirtualCurrencyEarned;

        public bool IsVideoAdAvailable()
        {
            return AdNetwork.VideoAvailable;
        }

        public void ShowVideoAd()
        {
            // The null checks run when the video ends, so handlers added during playback are still
            // called and none are needed.
            AdNetwork.ShowVideo(() => { if (OnVideoFinished != null) OnVideoFinished(); }, () => { if (OnVideoCancelled != null) OnVideoCancelled(); });
        }

        public bool IsFullscreenAdAvailable(eAdNetwork network)
        {
            return AdNetwork.FullscreenAvailable;
        }

        public void ShowFullscreenAd()
        {
            AdNetwork.ShowFullscreen();
        }

        public void CacheFullscreenAd()
        {
            // Asks the network to load a fullscreen ad ahead of showing it.
            AdNetwork.RequestFullscreen();
        }

        public bool IsOfferwallAvailable()
        {
            return AdNetwork.OfferwallAvailable;
        }
    }
}

/*
 * Runs a banner unit that does not wait for any SDK load event. LoadAd reports the ad as loaded,
 * counts an impression and shows it straight away. DisposeRawUnit hides the banner after the base
 * teardown.
 */
namespace Ad
{
    using UnityEngine;

    internal class AppLovinBannerView : ADUnitBase
    {
        public static AppLovinBannerView GenUnit(AdUnitRawData info)
        {
            AppLovinBannerView appLovinBannerView = new AppLovinBannerView();
            appLovinBannerView.Init(info);
            return appLovinBannerView;
        }

        internal override void Dispose()
        {
            base.Dispose();
        }

        internal override void DisposeRawUnit()
        {
            base.DisposeRawUnit();
            AppLovin.HideAd();
        }

        internal override void LoadAd()
        {
            base.LoadAd();
            // Loaded and impression are reported before the SDK confirms anything, because banners
            // do not subscribe to the shared listener.
            OnLoaded();
            OnImpression();
            Show();
        }

        protected override void Show()
        {
            base.Show();
            AppLovin.ShowAd(-10000f, -50000f);
        }

        private void Init(AdUnitRawData info)
        {
            InitUnit(info);
        }
    }
}

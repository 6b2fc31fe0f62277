/*
 * Runs an interstitial unit. It starts a preload as soon as it is created. LoadAd reports loaded
 * at once if an ad is already preloaded; otherwise it requests a preload and waits for the
 * LOADEDINTER event from the shared listener. Dispose must unsubscribe that handler, or the
 * listener keeps calling into the disposed unit.
 */
namespace Ad
{
    using UnityEngine;

    internal class AppLovinInterstitialAd : ADUnitBase
    {
        /// <summary>
        /// Kept so that Dispose can remove the same handler it registered.
        /// </summary>
        private ApplovinListenter _appLovinListenter;

        public static AppLovinInterstitialAd GenUnit(AdUnitRawData info, ApplovinListenter appLovinListenter)
        {
            AppLovinInterstitialAd appLovinInterstitialAd = new AppLovinInterstitialAd();
            appLovinInterstitialAd.Init(info);
            appLovinInterstitialAd._appLovinListenter = appLovinListenter;
            // The listener is null when InitMob skipped setup. The unit then learns its load state
            // only by polling in LoadAd.
            if (appLovinListenter != null)
            {
                appLovinListenter.AddAdListenter(appLovinInterstitialAd.OnApplovinAdEvent);
            }
            return appLovinInterstitialAd;
        }

        internal override void Dispose()
        {
            if (_appLovinListenter != null)
            {
                _appLovinListenter.RemoveAdListenter(OnApplovinAdEvent);
            }
            base.Dispose();
        }

        internal override void LoadAd()
        {
            base.LoadAd();
            if (HasPreloadedInterstitial())
            {
                OnLoaded();
                return;
            }
            PreloadInterstitial();
        }

        private bool HasAdZone()
        {
            // _key counts as a zone id only if it is non-empty and does not start with "null". For
            // example, "nullZone" falls back to the default zone.
            return !string.IsNullOrEmpty(_key) && !_key.StartsWith("null", System.StringComparison.Ordinal);
        }

        private bool HasPreloadedInterstitial()
        {
            if (HasAdZone())
            {
                return AppLovin.HasPreloadedInterstitial(_key);
            }
            return AppLovin.HasPreloadedInterstitial(null);
        }

        private void PreloadInterstitial()
        {
            if (HasAdZone())
            {
                AppLovin.PreloadInterstitial(_key);
                return;
            }
            AppLovin.PreloadInterstitial(null);
        }

        protected override void Show()
        {
            ShowInterstitial();
        }

        private void ShowInterstitial()
        {
            base.Show();
            if (HasAdZone())
            {
                AppLovin.ShowInterstitialForZoneId(_key);
            }
            else
            {
                AppLovin.ShowInterstitial();
            }
            // The impression is counted as soon as the show call is made, not when the SDK
            // confirms it.
            OnImpression();
        }

        private void Init(AdUnitRawData info)
        {
            InitUnit(info);
            InitInterstitial();
        }

        private void InitInterstitial()
        {
            PreloadInterstitial();
        }

        /// <summary>
        /// The event string is matched by substring, and other events are ignored. Every subscribed
        /// unit receives every event, so two interstitials would both react to one LOADEDINTER.
        /// </summary>
        public void OnApplovinAdEvent(string ev)
        {
            if (ev.Contains("LOADEDINTER"))
            {
                OnLoaded();
            }
            else if (ev.Contains("LOADINTERFAILED"))
            {
                // The error text includes the current network reachability, followed by the raw
                // event.
                OnError("netstate:" + Application.internetReachability.ToString() + ":" + ev);
            }
            else if (ev.Contains("HIDDENINTER"))
            {
                OnClose();
            }
        }
    }
}

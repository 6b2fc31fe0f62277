/*
 * Runs a rewarded video unit. Nothing loads at creation. LoadAd requests a load and at once passes
 * the current isAvaiable to calleeVideoStateChange. SDK events from the shared listener then
 * report availability: true on load, false on failure or close. A reward approval triggers
 * OnVideoReward. Dispose clears the callback and unsubscribes.
 */
namespace Ad
{
    using ADExternalHandleDef;
    using UnityEngine;

    internal class AppLovinRewardVideoAd : ADUnitBase
    {
        /// <summary>
        /// Copied from ADUtil when the unit is created, so a later reassignment in ADUtil does not
        /// reach this unit.
        /// </summary>
        internal calleeBool2Void calleeVideoStateChange;
        private ApplovinListenter _appLovinListenter;

        public static AppLovinRewardVideoAd GenUnit(AdUnitRawData info, ApplovinListenter appLovinListenter)
        {
            AppLovinRewardVideoAd appLovinRewardVideoAd = new AppLovinRewardVideoAd();
            appLovinRewardVideoAd.Init(info);
            appLovinRewardVideoAd.calleeVideoStateChange = ADUtil.calleeVideoStateChange;
            appLovinRewardVideoAd._appLovinListenter = appLovinListenter;
            if (appLovinListenter != null)
            {
                appLovinListenter.AddAdListenter(appLovinRewardVideoAd.OnApplovinAdEvent);
            }
            return appLovinRewardVideoAd;
        }

        internal override void Dispose()
        {
            // Cleared so the unit stops reporting availability after it is disposed.
            calleeVideoStateChange = null;
            if (_appLovinListenter != null)
            {
                _appLovinListenter.RemoveAdListenter(OnApplovinAdEvent);
            }
            base.Dispose();
        }

        private bool HasAdZone()
        {
            return !string.IsNullOrEmpty(_key) && !_key.StartsWith("null", System.StringComparison.Ordinal);
        }

        private void LoadRewardVideo()
        {
            if (HasAdZone())
            {
                AppLovin.LoadRewardedInterstitial(_key);
                return;
            }
            AppLovin.LoadRewardedInterstitial(null);
        }

        internal override void LoadAd()
        {
            base.LoadAd();
            LoadRewardVideo();
            if (calleeVideoStateChange != null)
            {
                // This reports the state before the load finishes. The true value comes later with
                // LOADEDREWARDED.
                calleeVideoStateChange(isAvaiable);
            }
        }

        protected override void Show()
        {
            base.Show();
            ShowRewardVideo();
            OnImpression();
            if (calleeVideoStateChange != null)
            {
                // Availability is reported again once the show request has been made.
                calleeVideoStateChange(isAvaiable);
            }
        }

        private void ShowRewardVideo()
        {
            if (HasAdZone())
            {
                AppLovin.ShowRewardedInterstitialForZoneId(_key);
                return;
            }
            AppLovin.ShowRewardedInterstitial();
        }

        private void Init(AdUnitRawData info)
        {
            InitUnit(info);
            InitVideo();
        }

        /// <summary>
        /// Intentionally empty, so the first load request happens only in LoadAd.
        /// </summary>
        private void InitVideo()
        {
        }

        /// <summary>
        /// Every video unit receives every SDK event. A reward approval does not change
        /// availability. After a close, the unit reports unavailable until a new LOADEDREWARDED
        /// arrives.
        /// </summary>
        public void OnApplovinAdEvent(string ev)
        {
            if (ev.Contains("LOADEDREWARDED"))
            {
                OnLoaded();
                if (calleeVideoStateChange != null)
                {
                    calleeVideoStateChange(true);
                }
            }
            else if (ev.Contains("REWARDAPPROVEDINFO"))
            {
                OnVideoReward();
            }
            else if (ev.Contains("LOADREWARDEDFAILED"))
            {
                OnError("netstate:" + Application.internetReachability.ToString() + ":" + ev);
                if (calleeVideoStateChange != null)
                {
                    calleeVideoStateChange(false);
                }
            }
            else if (ev.Contains("HIDDENREWARDED"))
            {
                OnClose();
                if (calleeVideoStateChange != null)
                {
                    calleeVideoStateChange(false);
                }
            }
        }
    }
}

/*
 * Builds AppLovin-backed ad units and starts the AppLovin SDK. InitMob has to run before GenUnit:
 * it adds the shared listener component to ADUtil.rootObj and stores it in a static field, and
 * GenUnit hands that field to interstitial and video units. If InitMob returns early, those units
 * get a null listener and never hear SDK events. Banners need no listener, and native types
 * produce no unit.
 */
namespace Ad
{
    using UnityEngine;

    public class AppLovinAdBroker
    {
        /// <summary>
        /// Stays null until InitMob passes all its checks.
        /// </summary>
        private static ApplovinListenter _appLovinListenter;

        internal static ADUnitBase GenUnit(AdUnitRawData info)
        {
            switch (info.adType)
            {
                case AD_TYPE.BANNER:
                    return AppLovinBannerView.GenUnit(info);
                case AD_TYPE.INTERSTITIAL:
                    return AppLovinInterstitialAd.GenUnit(info, _appLovinListenter);
                case AD_TYPE.NATIVE:
                    // Native and native-interstitial have no AppLovin implementation, so callers
                    // get null.
                    return null;
                case AD_TYPE.VIDEO:
                    return AppLovinRewardVideoAd.GenUnit(info, _appLovinListenter);
                case AD_TYPE.NATIVE_INTERSTITIAL:
                    return null;
            }
            return null;
        }

        private static bool HasAppLovinAdUnit(AdCfg cfg)
        {
            foreach (AdUnitRawData adUnitRawData in cfg.units)
            {
                if (adUnitRawData.adChannel == AD_CHANNEL.APPLOVIN)
                {
                    return true;
                }
            }
            return false;
        }

        internal static void InitMob(AdCfg cfg)
        {
            if (string.IsNullOrEmpty(cfg.applovinApp))
            {
                return;
            }
            // A key of "0" is treated the same as no key.
            if (cfg.applovinApp == "0")
            {
                return;
            }
            if (!HasAppLovinAdUnit(cfg))
            {
                return;
            }
            _appLovinListenter = ADUtil.rootObj.AddComponent<ApplovinListenter>();
            AppLovin.SetSdkKey(cfg.applovinApp);
            // The SDK is given the root object's name, so its events reach the object that carries
            // the listener component added above.
            AppLovin.SetUnityAdListener(ADUtil.rootObj.name);
            AppLovin.InitializeSdk();
        }
    }
}

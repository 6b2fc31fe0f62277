namespace Ad
{
    using System.Collections.Generic;

    public enum AD_TYPE
    {
        BANNER,
        INTERSTITIAL,
        NATIVE,
        VIDEO,
        NATIVE_INTERSTITIAL,
    }

    public enum AD_CHANNEL
    {
        APPLOVIN,
    }

    /// <summary>One ad unit of the config: its name in the game, its type, channel and zone key.</summary>
    public class AdUnitRawData
    {
        public string code;
        public AD_TYPE adType;
        public AD_CHANNEL adChannel;
        public string key;
    }

    public class AdCfg
    {
        public string applovinApp;
        public List<AdUnitRawData> units;
    }
}

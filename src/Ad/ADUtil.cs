namespace Ad
{
    using System.Collections.Generic;
    using ADExternalHandleDef;
    using UnityEngine;

    /// <summary>
    /// The game's entry to its ad units: Init makes them from the config, then each is loaded, shown
    /// and disposed by its code.
    /// </summary>
    public static class ADUtil
    {
        public static GameObject rootObj;
        public static calleeBool2Void calleeVideoStateChange;

        /// <summary>Every unit event with the unit's code: loaded, impression, error:text, close, reward.</summary>
        public static System.Action<string, string> calleeAdEvent;

        private static readonly Dictionary<string, ADUnitBase> _units = new Dictionary<string, ADUnitBase>();

        public static void Init(AdCfg cfg)
        {
            rootObj = new GameObject("ADUtil");
            AppLovinAdBroker.InitMob(cfg);
            foreach (AdUnitRawData info in cfg.units)
            {
                ADUnitBase unit = AppLovinAdBroker.GenUnit(info);
                if (unit != null)
                {
                    unit.calleeAdEvent = ev =>
                    {
                        if (calleeAdEvent != null)
                        {
                            calleeAdEvent(unit.code, ev);
                        }
                    };
                    _units[unit.code] = unit;
                }
            }
        }

        public static void Load(string code)
        {
            ADUnitBase unit;
            if (_units.TryGetValue(code, out unit))
            {
                unit.LoadAd();
            }
        }

        public static void Show(string code)
        {
            ADUnitBase unit;
            if (_units.TryGetValue(code, out unit))
            {
                unit.ShowAd();
            }
        }

        public static void Dispose(string code)
        {
            ADUnitBase unit;
            if (_units.Remove(code, out unit))
            {
                unit.Dispose();
            }
        }
    }
}

/*
 * Keeps the state and event reporting shared by ad units. LoadAd, Show and DisposeRawUnit are
 * empty virtual hooks here, and the protected On methods set isAvaiable and pass one event name to
 * calleeAdEvent. ShowAd goes through only while isAvaiable is true. The base Show only clears the
 * flag, so ShowAd then does nothing until OnLoaded sets it again.
 */
namespace Ad
{
    using ADExternalHandleDef;

    /// <summary>
    /// Base of the channel's units: keeps the unit's code, key and availability, and reports each event
    /// to the game through calleeAdEvent, which Dispose clears.
    /// </summary>
    internal class ADUnitBase
    {
        internal string code;
        protected string _key;
        internal bool isAvaiable;
        internal calleeStr2Void calleeAdEvent;

        protected void InitUnit(AdUnitRawData info)
        {
            code = info.code;
            _key = info.key;
        }

        internal virtual void LoadAd()
        {
        }

        protected virtual void Show()
        {
            isAvaiable = false;
        }

        internal void ShowAd()
        {
            if (isAvaiable)
            {
                Show();
            }
        }

        /// <summary>
        /// The callback is cleared before DisposeRawUnit runs, so any event raised during raw
        /// disposal reaches no one.
        /// </summary>
        internal virtual void Dispose()
        {
            calleeAdEvent = null;
            DisposeRawUnit();
        }

        internal virtual void DisposeRawUnit()
        {
        }

        protected void OnLoaded()
        {
            isAvaiable = true;
            Report("loaded");
        }

        protected void OnImpression()
        {
            Report("impression");
        }

        protected void OnError(string text)
        {
            // An error also ends availability, so a failed load cannot be shown.
            isAvaiable = false;
            Report("error:" + text);
        }

        protected void OnClose()
        {
            Report("close");
        }

        protected void OnVideoReward()
        {
            Report("reward");
        }

        private void Report(string ev)
        {
            if (calleeAdEvent != null)
            {
                calleeAdEvent(ev);
            }
        }
    }
}

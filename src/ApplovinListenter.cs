/*
 * A Unity component that receives AppLovin SDK event strings and passes each one to every handler
 * registered by the ad units, through one multicast delegate.
 */
using ADExternalHandleDef;
using UnityEngine;

public class ApplovinListenter : MonoBehaviour
{
    internal calleeStr2Void _calleeAdListener;

    public void AddAdListenter(calleeStr2Void adListener)
    {
        // Adds to the delegate, so registering twice calls twice.
        _calleeAdListener += adListener;
    }

    public void RemoveAdListenter(calleeStr2Void adListener)
    {
        // Removing a handler that was never added leaves the delegate unchanged.
        _calleeAdListener -= adListener;
    }

    public void onAppLovinEventReceived(string ev)
    {
        // The delegate is null when no unit is subscribed.
        if (_calleeAdListener != null)
        {
            _calleeAdListener(ev);
        }
    }
}

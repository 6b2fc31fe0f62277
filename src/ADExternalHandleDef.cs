/*
 * Delegate types for callbacks that take one string or one bool.
 */
namespace ADExternalHandleDef
{
    public delegate void calleeStr2Void(string str);

    public delegate void calleeBool2Void(bool value);
}

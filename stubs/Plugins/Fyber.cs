// Stand-in for Fyber (rewarded video ads): none unless a test offers one.
using System;

namespace FyberPlugin;

public enum AdFormat
{
    REWARDED_VIDEO, INTERSTITIAL, BANNER
}

public class Settings
{
}

public class Fyber
{
    public static Fyber With(string appId) { return new Fyber(); }
    public Fyber WithSecurityToken(string token) { return this; }
    public Settings Start() { return new Settings(); }
}

public static class FyberLogger
{
    public static void EnableLogging(bool b) { }
}

public class RequestError
{
    public string Description;
}

public class AdResult
{
    public AdFormat AdFormat;
    public string Message;
    public object Status;
}

public class Ad
{
    public AdFormat AdFormat;

    public void Start()
    {
        FyberCallback.RaiseAdFinished(new AdResult { AdFormat = AdFormat, Message = "CLOSE_FINISHED", Status = "OK" });
    }
}

public static class FyberCallback
{
    public static event Action<Ad> AdAvailable;
    public static event Action<AdFormat> AdNotAvailable;
    public static event Action<RequestError> RequestFail;
    public static event Action<AdResult> AdFinished;

    internal static void RaiseAdAvailable(Ad a) { AdAvailable?.Invoke(a); }
    internal static void RaiseAdNotAvailable(AdFormat f) { AdNotAvailable?.Invoke(f); }
    internal static void RaiseAdFinished(AdResult r) { AdFinished?.Invoke(r); }
}

public class RewardedVideoRequester
{
    static bool _offer;

    public static RewardedVideoRequester Create() { return new RewardedVideoRequester(); }
    public RewardedVideoRequester NotifyUserOnCompletion(bool b) { return this; }

    public void Request()
    {
        bool offer = _offer;
        _offer = false;
        if (offer) FyberCallback.RaiseAdAvailable(new Ad { AdFormat = AdFormat.REWARDED_VIDEO });
        else FyberCallback.RaiseAdNotAvailable(AdFormat.REWARDED_VIDEO);
    }

    // Test hook: the next Request finds a rewarded video (once).
    public static void OfferAdForTest() { _offer = true; }
}

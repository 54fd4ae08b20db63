// Stand-in for the TinyAds plugin (cross-promotion ads): no ad service is rebuilt.
public static class TinyAdsPlugin
{
    public static void CustomAdClickthrough()
    {
    }
}

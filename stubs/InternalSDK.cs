// Stand-in for the native platform SDK (the game's Android/iOS plug-in), reached through PluginManager.
// The remote config comes from the setting MAIN_APP_URLS, which points a run at a resource server.
using System;
using System.Globalization;
using UnityEngine;

public class InternalSDK
{
    public bool isInCN()
    {
        return RegionInfo.CurrentRegion.TwoLetterISORegionName == "CN";
    }

    public string getMainAppUrls()
    {
        return Environment.GetEnvironmentVariable("MAIN_APP_URLS") ?? string.Empty;
    }

    public void makeToast(string text)
    {
        Debug.Log("Toast: " + text);
    }
}

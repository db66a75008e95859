// Stand-in for the analytics service, reached through PluginManager: it logs each event it is sent.
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsPlugin
{
    public void SendEvent(string name, Dictionary<string, string> data)
    {
        List<string> fields = new List<string>();
        foreach (KeyValuePair<string, string> kv in data)
        {
            fields.Add(kv.Key + "=" + kv.Value);
        }
        Debug.Log("Event: " + name + " " + string.Join(" ", fields));
    }
}

// Stand-in for Google Analytics for Unity (GoogleAnalyticsV3 and its hit builders): nothing is sent;
// each hit is printed.
using System;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour {

    public void StartSession () {
        Console.WriteLine ("[analytics] session started");
    }

    public void LogEvent (EventHitBuilder builder) {
        Console.WriteLine ("[analytics] event " + builder.category + ": " + builder.action);
    }

    public void LogScreen (AppViewHitBuilder builder) {
        Console.WriteLine ("[analytics] screen " + builder.screenName);
    }
}

public class EventHitBuilder {
    internal string category, action;

    public EventHitBuilder SetEventCategory (string category) {
        this.category = category;
        return this;
    }

    public EventHitBuilder SetEventAction (string action) {
        this.action = action;
        return this;
    }
}

public class AppViewHitBuilder {
    internal string screenName;

    public AppViewHitBuilder SetScreenName (string screenName) {
        this.screenName = screenName;
        return this;
    }
}

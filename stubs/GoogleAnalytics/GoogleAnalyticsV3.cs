// Stand-in for the GoogleAnalyticsV3 plug-in: keeps each hit and prints it on one line.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppViewHitBuilder
{
	public string screenName;

	public AppViewHitBuilder SetScreenName(string screenName)
	{
		this.screenName = screenName;
		return this;
	}
}

public class EventHitBuilder
{
	public string category, action;
	public long value;
	public SortedDictionary<int, string> customDimensions = new SortedDictionary<int, string>();
	public SortedDictionary<int, string> customMetrics = new SortedDictionary<int, string>();

	public EventHitBuilder SetEventCategory(string category) { this.category = category; return this; }
	public EventHitBuilder SetEventAction(string action) { this.action = action; return this; }
	public EventHitBuilder SetEventValue(long value) { this.value = value; return this; }
	public EventHitBuilder SetCustomDimension(int index, string value) { customDimensions[index] = value; return this; }
	public EventHitBuilder SetCustomMetric(int index, string value) { customMetrics[index] = value; return this; }
}

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public static List<string> hits = new List<string>();

	void Hit(string hit)
	{
		// Hits only go to this list and the console; the plug-in sends them to Google Analytics.
		hits.Add(hit);
		Console.WriteLine("analytics: " + hit);
	}

	public void LogScreen(string screenName)
	{
		Hit("screen " + screenName);
	}

	public void LogScreen(AppViewHitBuilder builder)
	{
		Hit("screen " + builder.screenName);
	}

	public void LogEvent(EventHitBuilder builder)
	{
		string hit = "event " + builder.category + " " + builder.action + " value=" + builder.value;
		foreach (KeyValuePair<int, string> cd in builder.customDimensions) hit += " cd" + cd.Key + "=" + cd.Value;
		foreach (KeyValuePair<int, string> cm in builder.customMetrics) hit += " cm" + cm.Key + "=" + cm.Value;
		Hit(hit);
	}

	public void StopSession()
	{
		Hit("session end");
	}
}

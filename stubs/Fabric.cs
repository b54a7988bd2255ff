// Stand-in for the Fabric Answers SDK (Fabric.Answers): custom events are recorded and logged, not sent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Answers
{
	public static class Answers
	{
		public class LoggedEvent
		{
			public string Name;
			public Dictionary<string, object> Attributes;
		}

		// Stand-in record.
		public static readonly List<LoggedEvent> Events = new List<LoggedEvent>();

		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			var attributes = customAttributes == null ? new Dictionary<string, object>() : new Dictionary<string, object>(customAttributes);
			Events.Add(new LoggedEvent { Name = eventName, Attributes = attributes });
			Debug.Log("Answers event " + eventName + " {" + string.Join(", ", attributes.Select(a => a.Key + ": " + a.Value)) + "}");
		}
	}
}

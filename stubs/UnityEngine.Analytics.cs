// Stand-in for Unity Analytics (UnityEngine.Analytics): events are recorded and logged, not sent.
using System;
using System.Collections.Generic;
using System.Linq;
using EventData = System.Collections.Generic.IDictionary<string, object>;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class AnalyticsEvent
	{
		public class LoggedEvent
		{
			public string Name;
			public IDictionary<string, object> Parameters;
		}

		public static readonly List<LoggedEvent> Events = new List<LoggedEvent>();

		// Standard parameters (name, value pairs; null values left out) come before the caller's data.
		internal static AnalyticsResult Record(string name, EventData eventData, params object[] standard)
		{
			var parameters = new Dictionary<string, object>();
			for (int i = 0; i + 1 < standard.Length; i += 2)
				if (standard[i + 1] != null) parameters[(string)standard[i]] = standard[i + 1];
			if (eventData != null)
				foreach (KeyValuePair<string, object> pair in eventData) parameters[pair.Key] = pair.Value;
			Events.Add(new LoggedEvent { Name = name, Parameters = parameters });
			Debug.Log("Analytics event " + name + " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}");
			// Every call returns Ok here; Unity returns other results, such as AnalyticsDisabled
			// or TooManyItems, when it does not accept an event.
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Custom(string eventName, EventData eventData = null) { return Record(eventName, eventData); }

		public static AnalyticsResult TutorialStart(string tutorialId = null, EventData eventData = null) { return Record("tutorial_start", eventData, "tutorial_id", tutorialId); }
		public static AnalyticsResult TutorialComplete(string tutorialId = null, EventData eventData = null) { return Record("tutorial_complete", eventData, "tutorial_id", tutorialId); }
		public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, EventData eventData = null) { return Record("tutorial_step", eventData, "step_index", stepIndex, "tutorial_id", tutorialId); }

		public static AnalyticsResult LevelStart(string levelName, EventData eventData = null) { return Record("level_start", eventData, "level_name", levelName); }
		public static AnalyticsResult LevelQuit(string levelName, EventData eventData = null) { return Record("level_quit", eventData, "level_name", levelName); }
		public static AnalyticsResult LevelComplete(string levelName, EventData eventData = null) { return Record("level_complete", eventData, "level_name", levelName); }
		public static AnalyticsResult LevelFail(string levelName, EventData eventData = null) { return Record("level_fail", eventData, "level_name", levelName); }
	}

	public static class Analytics
	{
		/// <summary>
		/// Any number of parameters is kept here; Unity's CustomEvent accepts at most ten and
		/// returns TooManyItems for more.
		/// </summary>
		public static AnalyticsResult CustomEvent(string customEventName, EventData eventData) { return AnalyticsEvent.Record(customEventName, eventData); }
	}
}

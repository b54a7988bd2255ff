// Stand-in for the Firebase Analytics SDK (Firebase.Analytics): events are recorded and logged, not sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
		public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }

		// Stand-in: what the parameter holds, a string or a long.
		public string Name { get; private set; }
		public object Value { get; private set; }

		public override string ToString() { return Name + ": " + Value; }
	}

	public static class FirebaseAnalytics
	{
		public const string EventLevelUp = "level_up";
		public const string EventTutorialBegin = "tutorial_begin";
		public const string EventTutorialComplete = "tutorial_complete";
		public const string ParameterAchievementId = "achievement_id";
		public const string ParameterItemName = "item_name";
		public const string ParameterLevel = "level";
		public const string ParameterLevelName = "level_name";
		public const string ParameterValue = "value";

		public class LoggedEvent
		{
			public string Name;
			public Parameter[] Parameters;
		}

		// Stand-in records.
		public static readonly List<LoggedEvent> Events = new List<LoggedEvent>();
		public static string CurrentScreen { get; private set; }

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			parameters = parameters ?? new Parameter[0];
			Events.Add(new LoggedEvent { Name = name, Parameters = (Parameter[])parameters.Clone() });
			Debug.Log("Firebase event " + name + " {" + string.Join<Parameter>(", ", parameters) + "}");
		}

		/// <summary>
		/// screenClass is dropped here; the Firebase SDK records it with the screen name as that
		/// screen's class.
		/// </summary>
		public static void SetCurrentScreen(string screenName, string screenClass)
		{
			CurrentScreen = screenName;
			Debug.Log("Firebase screen " + screenName);
		}

		internal static void Reset()
		{
			Events.Clear();
			CurrentScreen = null;
		}
	}
}

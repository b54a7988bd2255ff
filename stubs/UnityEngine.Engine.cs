// Stand-in for the Unity engine (UnityEngine): frame loop and host API (EngineHost), messages, coroutines, Application, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	// The host's side: what Unity's player loop does, run by a host or a test.
	public static class EngineHost
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();

		// One frame: pending Start calls, Update, then coroutine steps.
		public static void RunFrame()
		{
			Time.frameCount++;
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.live && !b.started && Messages.Allowed(b))
				{
					b.started = true;
					Messages.Send(b, "Start");
				}
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.live && b.started) Messages.Send(b, "Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.frame != Time.frameCount && c.Ready) c.Step();
			coroutines.RemoveAll(c => c.done);
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		// Runs frames until done() holds, letting real time pass between them; false if it never did.
		public static bool RunUntil(Func<bool> done, int maxFrames = 1000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				if (i > 0) Thread.Sleep(2);
				RunFrame();
			}
			return done();
		}

		// Destroys every object and clears every record, for a clean start.
		public static void Reset()
		{
			Application.Reset();
			for (int pass = 0; pass < 3 && gameObjects.Count > 0; pass++)
				foreach (GameObject g in gameObjects.ToArray())
					if (!g.destroyed && g.transform.parentTransform == null) Object.Destroy(g);
			gameObjects.Clear();
			behaviours.Clear();
			foreach (ScriptableObject a in assets.ToArray())
				Object.Destroy(a);
			assets.Clear();
			coroutines.Clear();
			Resources.cache.Clear();
			Analytics.AnalyticsEvent.Events.Clear();
			Firebase.Analytics.FirebaseAnalytics.Reset();
			SpilGames.Unity.Base.SDK.SpilAds.Reset();
			SpilGames.Unity.Base.SDK.SpilWalletUtil.Events.Clear();
			Fabric.Answers.Answers.Events.Clear();
			Purchasing.StandInStore.products.Clear();
			SceneManagement.SceneManager.Reset();
		}
	}

	// Script messages (Awake, Start, Update...) are found by name, whatever their visibility.
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// In edit mode only [ExecuteInEditMode] scripts get messages.
		internal static bool Allowed(Object target)
		{
			return Application.isPlaying || !(target is MonoBehaviour) || target.GetType().IsDefined(typeof(ExecuteInEditMode), false);
		}

		internal static void Send(Object target, string message)
		{
			if (!Allowed(target))
				return;
			MethodInfo m = Find(target.GetType(), message);
			if (m == null)
				return;
			try
			{
				// A message that returns IEnumerator (IEnumerator Start...) runs as a coroutine.
				if (m.Invoke(target, null) is IEnumerator routine && target is MonoBehaviour b)
					b.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		static MethodInfo Find(Type type, string message)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, message), out m))
				return m;
			for (Type t = type; m == null && t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return methods[(type, message)] = m;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int frame;
		object waitFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Ready { get { return waitFor is Coroutine c ? c.done : !(waitFor is AsyncOperation op) || op.isDone; } }

		// Runs until the next yield; a yielded IEnumerator runs nested at once.
		internal void Step()
		{
			frame = Time.frameCount;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (done)
					return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) Finish();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				waitFor = top.Current;
				return;
			}
		}

		internal void Finish()
		{
			done = true;
			stack.Clear();
			owner.routines.Remove(this);
		}
	}

	// Like Unity's: a coroutine that yields one waits while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly double until;

		public WaitForSecondsRealtime(float time) { until = Time.Realtime + time; }

		public override bool keepWaiting { get { return Time.Realtime < until; } }
	}

	public static class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

		internal static double Realtime { get { return clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get; internal set; }
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	// Unity's names and values, for the languages that the game names.
	public enum SystemLanguage
	{
		Chinese = 6,
		Dutch = 9,
		English = 10,
		French = 14,
		ChineseSimplified = 40,
		Unknown = 42,
	}

	public static class Application
	{
		static readonly Dictionary<string, SystemLanguage> languages = new Dictionary<string, SystemLanguage>
		{
			{ "en", SystemLanguage.English }, { "nl", SystemLanguage.Dutch }, { "fr", SystemLanguage.French },
			{ "zh", SystemLanguage.Chinese },
		};

		// Settable in the stand-in: false is edit mode.
		public static bool isPlaying { get; set; } = true;
		public static RuntimePlatform platform { get; set; } = MachinePlatform();
		public static SystemLanguage systemLanguage { get; set; } = EnvironmentLanguage();

		static RuntimePlatform MachinePlatform()
		{
			if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
			if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
			return RuntimePlatform.LinuxPlayer;
		}

		// From LANG, e.g. "nl_NL.UTF-8" is Dutch; "C", "POSIX" and unlisted languages are Unknown.
		static SystemLanguage EnvironmentLanguage()
		{
			string lang = (Environment.GetEnvironmentVariable("LANG") ?? string.Empty).Split('.', '@', '_')[0].ToLowerInvariant();
			SystemLanguage language;
			return languages.TryGetValue(lang, out language) ? language : SystemLanguage.Unknown;
		}

		internal static void Reset()
		{
			isPlaying = true;
			platform = MachinePlatform();
			systemLanguage = EnvironmentLanguage();
		}
	}

	// Writes to the console; errors never throw.
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}
}

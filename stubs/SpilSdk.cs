// Stand-in for the Spil Games SDK (SpilGames.Unity.Base.SDK): available ads are watched at once; wallet events recorded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SpilGames.Unity.Base.SDK
{
	public enum enumAdType { RewardVideo }

	public static class SpilAds
	{
		public static bool HasPersonalizedAdsEnabled = true;

		// Stand-in: whether an ad can be had, the ads shown and the availability requests made.
		public static bool IsAdAvailable = true;
		public static readonly List<enumAdType> Shown = new List<enumAdType>();
		public static int RequestCount;

		public static void Show(enumAdType adType, Action<bool> callback)
		{
			if (IsAdAvailable)
				Shown.Add(adType);
			Debug.Log("Spil ad " + adType + (IsAdAvailable ? " watched" : " not available"));
			if (callback != null)
				callback(IsAdAvailable);
		}

		public static void RequestAvailable(enumAdType adType, Action<bool> callback)
		{
			RequestCount++;
			if (callback != null)
				callback(IsAdAvailable);
		}

		internal static void Reset()
		{
			HasPersonalizedAdsEnabled = true;
			IsAdAvailable = true;
			Shown.Clear();
			RequestCount = 0;
		}
	}

	public static class SpilWalletUtil
	{
		// Stand-in record of the reasons sent.
		public static readonly List<string> Events = new List<string>();

		public static void SendWalletEvent(string reason)
		{
			Events.Add(reason);
			Debug.Log("Spil wallet event " + reason);
		}
	}
}

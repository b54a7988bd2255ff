// Shared coroutine waits.
public static class CoroutineUtil
{
	/// <summary>
	/// Each call builds a new wait, timed in real time rather than scaled game time.
	/// </summary>
	public static UnityEngine.WaitForSecondsRealtime WaitForSecondsRealtime(float seconds)
	{
		return new UnityEngine.WaitForSecondsRealtime(seconds);
	}
}

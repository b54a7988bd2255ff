using System.Collections.Generic;
using Fabric.Answers;

// Custom events sent to Fabric Answers.
public static class FabricEvents
{
	public static void LogShowVideoAdEvent(string placement)
	{
		Answers.LogCustom("Show Video Ad", new Dictionary<string, object> { { "Placement", placement } });
	}
}

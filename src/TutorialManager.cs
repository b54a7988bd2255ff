public class TutorialManager
{
	// The running tutorial step, -1 when no tutorial runs.
	public static int TutorialState = -1;
}

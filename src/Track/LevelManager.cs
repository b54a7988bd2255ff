// The level scene's manager: whether it is the level editor, and the player's body.
public class LevelManager : SingleSceneSingleton<LevelManager>
{
	public bool IsLevelEditor;
	public PhysicalPlayer PhysicalPlayer;
}

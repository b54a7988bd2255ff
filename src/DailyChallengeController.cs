// Keeps the player's daily challenge state.
public class DailyChallengeController : Singleton<DailyChallengeController>
{
	public League League;
}

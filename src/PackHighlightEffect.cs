using UnityEngine;

// The glow behind a pack button; all of them are switched together.
public class PackHighlightEffect : MonoBehaviour
{
	[SerializeField]
	private GameObject highlight;

	public static void SetHighlightEffect(bool on)
	{
		foreach (PackHighlightEffect effect in FindObjectsOfType<PackHighlightEffect>())
		{
			effect.highlight.SetActive(on);
		}
	}
}

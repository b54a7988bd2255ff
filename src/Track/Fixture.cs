using UnityEngine;

// A prop placed along a track segment; editor-only ones show only in the level editor.
public class Fixture : MonoBehaviour
{
	public bool InEditorOnly;
}

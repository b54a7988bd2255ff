// Stand-in for Unity's UI package (UnityEngine.UI): Text and Image.
using System;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;

		/// <summary>
		/// Setting text here only stores it, with null becoming empty as in Unity; Unity's Text
		/// also marks its mesh and layout for a rebuild, which this stub does not.
		/// </summary>
		public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
	}

	public class Image : MonoBehaviour
	{
		[SerializeField] float m_FillAmount = 1;

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}
}

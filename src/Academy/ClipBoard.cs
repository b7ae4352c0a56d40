using UnityEngine;

namespace Academy
{
	/// <summary>
	/// Puts text on the device's clipboard.
	/// </summary>
	public class ClipBoard
	{
		public void ExportString(string in_text)
		{
			GUIUtility.systemCopyBuffer = in_text;
		}
	}
}

// Stand-in for CRIWARE ADX2's CriAtom component, CriAtomCueSheet, CriAtomExAcb and CriAtomEx: cue sheets and category volumes are kept, no sound is loaded or played.
using System.Collections.Generic;
using UnityEngine;

public class CriAtom : MonoBehaviour
{
	public bool dontDestroyOnLoad = false;

	static readonly Dictionary<string, CriAtomCueSheet> cue_sheets_ = new Dictionary<string, CriAtomCueSheet>();
	static readonly Dictionary<string, float> category_volumes_ = new Dictionary<string, float>();
	static readonly Dictionary<int, float> category_id_volumes_ = new Dictionary<int, float>();

	/// <summary>
	/// Registers a cue sheet under its name; a name already registered keeps its first sheet.
	/// </summary>
	public static CriAtomCueSheet AddCueSheet(string name, string acbFile, string awbFile, CriFsBinder binder = null)
	{
		CriAtomCueSheet cue_sheet;
		if (!cue_sheets_.TryGetValue(name, out cue_sheet))
		{
			cue_sheet = new CriAtomCueSheet();
			cue_sheet.name = name;
			cue_sheet.acbFile = acbFile;
			cue_sheet.awbFile = awbFile;
			cue_sheet.acb = new CriAtomExAcb();
			cue_sheets_.Add(name, cue_sheet);
		}
		return cue_sheet;
	}

	public static void RemoveCueSheet(string name)
	{
		cue_sheets_.Remove(name);
	}

	/// <summary>
	/// The registered cue sheet of that name, or null.
	/// </summary>
	public static CriAtomCueSheet GetCueSheet(string name)
	{
		CriAtomCueSheet cue_sheet;
		cue_sheets_.TryGetValue(name, out cue_sheet);
		return cue_sheet;
	}

	/// <summary>
	/// The ACB of the named cue sheet, or null when no such sheet is registered.
	/// </summary>
	public static CriAtomExAcb GetAcb(string cueSheetName)
	{
		CriAtomCueSheet cue_sheet = GetCueSheet(cueSheetName);
		return cue_sheet != null ? cue_sheet.acb : null;
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		category_volumes_[name] = volume;
	}

	public static void SetCategoryVolume(int id, float volume)
	{
		category_id_volumes_[id] = volume;
	}

	/// <summary>
	/// The volume last set for the category; 1 before any is set.
	/// </summary>
	public static float GetCategoryVolume(string name)
	{
		float volume;
		return category_volumes_.TryGetValue(name, out volume) ? volume : 1f;
	}
}

[System.Serializable]
public class CriAtomCueSheet
{
	public string name = "";
	public string acbFile = "";
	public string awbFile = "";
	public CriAtomExAcb acb;
}

public class CriAtomExAcb
{
}

public static class CriAtomEx
{
	public enum SoundRendererType
	{
		Default = 0,
		Native = 1,
	}

	public static void RegisterAcf(CriFsBinder binder, string acfPath)
	{
	}

	public static void UnregisterAcf()
	{
	}
}

/*
 * Displays one contest entry for a special event: a card built from background, frame and
 * character textures, plus name, suit and vote labels and a decision button. Awake hides the
 * object; LoadMascotCharacter shows it, fills the labels and starts a coroutine that loads the
 * three textures side by side, naming them from the scene's event number and the given id.
 * is_ready follows the character texture. Update keeps the button collider matching the flag from
 * SetActiveCollider. Clear detaches the button delegate and releases the texture, button and vote
 * label references.
 */
using UnityEngine;
using System.Collections;

namespace Academy
{
namespace SpecialEvent
{

public class SpecialEventContestMascot : MonoBehaviour
{
//=========================================================
// constants
//=========================================================
private const string MascotNameFmt = "Events_{0:00}_mascot_{1:00}.png";
private const string ArcanaNameFmt = "Events_{0:00}_card_{1:00}.png";
private const string CardBgFmt = "Events_{0:00}_card_00.png";
private const string CardFrameFmt = "Events_{0:00}_card_01.png";

//=========================================================
// public functions
//=========================================================
public bool is_ready { get { return IsLoadEnd(character_); } }
public Academy.UI.DecisionButton button { get { return button_; } }

public void LoadMascotCharacter(string name, int id, string suit_name)
{
	// Activation comes first because Awake leaves the object inactive and Unity cannot start a
	// coroutine on an inactive object.
	gameObject.SetActive(true);
	name_label_.text = name;
	suit_label_.text = suit_name;
	StartCoroutine(LoadMascotCharacterCoroutine(id));
}
public void SetReturnValue(int value)
{
	button_.return_flag = value;
}
public void SetDelegate(Academy.UI.ButtonTemplate.DelegateFlag on_click)
{
	button_.SetDelegate(on_click);
}
public void SetActiveCollider(bool active)
{
	active_collider_ = active;
}
public void SetVoteNum(int num)
{
	vote_label_.text = num.ToString();
}
public void Clear()
{
	button_.DelegateClear();
	button_ = null;
	background_ = null;
	character_ = null;
	frame_ = null;
	vote_background_ = null;
	vote_label_ = null;
}

//=========================================================
// local functions
//=========================================================
IEnumerator LoadMascotCharacterCoroutine(int id)
{
	// All three loads are started before any is awaited, so they run at the same time.
	var col_list = new System.Collections.Generic.List<Coroutine>();

	int event_number = ((SpecialEventController)GameSystem.scene_controller).event_number;
	string background_name = string.Format(CardBgFmt, event_number);
	col_list.Add(StartCoroutine(background_.LoadTexture(background_name, (p) => {
		p.Apply();
	})));
	string frame_name = string.Format(CardFrameFmt, event_number);
	col_list.Add(StartCoroutine(frame_.LoadTexture(frame_name, (p) => {
		p.Apply();
	})));

	string character_name;
	// For example, event 12 with id 3 gives "Events_12_mascot_03.png", while event 5 with id 3
	// gives "Events_05_card_03.png".
	if (event_number == 12) {
		character_name = string.Format(MascotNameFmt, event_number, id);
	} else {
		character_name = string.Format(ArcanaNameFmt, event_number, id);
	}
	col_list.Add(StartCoroutine(character_.LoadTexture(character_name, (p) => {
		p.Apply();
	})));
	foreach (var c in col_list) {
		yield return c;
	}
	// This coroutine never starts a load for vote_background_; the loop only waits, one frame at a
	// time, until its status is End or Error.
	while (!IsLoadEnd(vote_background_)) {
		yield return 0;
	}
}
bool IsLoadEnd(Academy.Common.SetBinderTexture bind)
{
	if (bind.Status == Academy.Common.SetBinderTexture.LoadStatus.End) return true;
	if (bind.Status == Academy.Common.SetBinderTexture.LoadStatus.Error) return true;
	return false;
}
void Awake()
{
	gameObject.SetActive(false);
}
void Update()
{
	// The collider is written only when it differs from the flag.
	if (button_.collider.enabled != active_collider_) {
		button_.collider.enabled = active_collider_;
	}
}
//=========================================================
// くくり
//=========================================================
[SerializeField] Academy.Common.SetBinderTexture background_ = null;
[SerializeField] Academy.Common.SetBinderTexture character_ = null;
[SerializeField] Academy.Common.SetBinderTexture frame_ = null;
[SerializeField] Academy.Common.SetBinderTexture vote_background_ = null;

[SerializeField] Academy.UI.DecisionButton button_ = null;

[SerializeField] UILabel vote_label_ = null;
[SerializeField] UILabel name_label_ = null;
[SerializeField] UILabel suit_label_ = null;
/// <summary>
/// Starts true, so the button stays clickable until SetActiveCollider(false) is called.
/// </summary>
bool active_collider_ = true;
//=========================================================
}

}	// SpecialEvent
}	// Academy

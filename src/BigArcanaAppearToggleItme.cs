/*
 * Shows one big arcana schedule row: a time range with a toggle, or a "none" label when the
 * schedule id is -1. SetSchedule may run before or after Start, and check_flag_applied_ keeps
 * Start from overwriting a checkFlag that SetSchedule has already applied.
 */
using UnityEngine;
using API;

public class BigArcanaAppearToggleItme : MonoBehaviour {

    [SerializeField] BigArcanaSchedule big_arcana_schedule_;
    [SerializeField] UIToggle toggle_;
    [SerializeField] UILabel label_;
    [SerializeField] UILabel none_label_;

    bool check_flag_applied_ = false;

    public BigArcanaSchedule big_arcana_schedule {
        get {
            return big_arcana_schedule_;
        }
    }

    public UIToggle toggle {
        get {
            return  toggle_;
        }
    }

    public void SetSchedule(BigArcanaSchedule in_schedule)
    {
        big_arcana_schedule_ = in_schedule;    

        // An id of -1 shows only the none label and leaves the toggle state as it was.
        if (big_arcana_schedule_.id == -1) {
            ActiveSchedule(false);
        } else {
            ActiveSchedule(true);
            // A start of 10 and an end of 12 gives "10 ～ 12時".
            label_.text = string.Format("{0} ～ {1}時", big_arcana_schedule_.startAppearTime, big_arcana_schedule_.endAppearTime);
            toggle_.Set(big_arcana_schedule_.checkFlag);
            check_flag_applied_ = true;
        }
    }

    void Start() {
        // An unassigned field falls back to the first matching component found among the children.
        toggle_ = toggle_ ?? GetComponentInChildren<UIToggle>();
        label_ = label_ ?? GetComponentInChildren<UILabel>();

        // This sets the toggle to on when Start runs, unless SetSchedule already applied a checkFlag.
        if (!check_flag_applied_) {
            toggle_.Set(true);
        }

    }

    /// <summary>
    /// Shows either the toggle and time label together, or the none label alone.
    /// </summary>
    void ActiveSchedule(bool in_active)
    {
        if (in_active) {
            toggle_.gameObject.SetActive(true);
            label_.gameObject.SetActive(true);
            none_label_.gameObject.SetActive(false);
        } else {
            toggle_.gameObject.SetActive(false);
            label_.gameObject.SetActive(false);
            none_label_.gameObject.SetActive(true);
        }
    }
}

/*
 * Runs the event's main button and, for contest events, the vote UI around it. Setup binds the
 * scene controller and its settings, places the button and wires the sub button according to
 * settings.buttonInfo.function. It then starts the texture loads and button activation as parallel
 * coroutines and waits on each. The vote methods forward to the controller's contest object only
 * when the controller exists and that object is active and enabled; otherwise they do nothing.
 * SetActiveButton decides whether the button is enabled from the function type and, for votes, the
 * ticket count, then loads the matching enable or disable texture.
 */
using Academy.Common;
using Academy.Arcana;
using Academy.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.SpecialEvent
{
    public class SpecialEventMainButton : MonoBehaviour
    {
        [SerializeField]
        Transform parent_;
        [SerializeField]
        DecisionButton button_;
        [SerializeField]
        DecisionButton sub_button_;
        [SerializeField]
        UILabel label_vote_item_name_;
        [SerializeField]
        UILabel label_vote_item_num_;
        [SerializeField]
        SetBinderTexture binder_item_bg_;
        [SerializeField]
        SetBinderTexture binder_tex_;
        [SerializeField]
        SetBinderTexture sub_binder_tex_;

        /// <summary>
        /// Indexed by an arcana's rank in OpenPop: rank 0 shows "C", rank 4 shows "SS", and ranks 6
        /// to 8 all show "S+".
        /// </summary>
        readonly string[] rank_text =
            new string[] {
            "C",
            "B",
            "A",
            "S",
            "SS",
            "S3",
            "S+",
            "S+",
            "S+",
        };

        SpecialEventController controller_;
        SpecialEventSettingData settings_;
        bool init_vote_;
        bool active_button_;
        public VoteArcanaList vote_arcana_book { get { return contest_obj.arcana_list; } }
        public bool is_init_vote { get { return init_vote_; } }
        public bool active_button { get { return active_button_; } }
        /// <summary>
        /// Reads through controller_ on every access, so it throws while controller_ is null; the
        /// guards below test controller_ before touching it.
        /// </summary>
        SpecialEventContestObject contest_obj { get { return controller_.contest_obj; } }

        public IEnumerator Setup(SpecialEventController ctrl)
        {
            controller_ = ctrl;
            settings_ = ctrl.settings;
            SetPosition(settings_.buttonInfo.position_x, settings_.buttonInfo.position_y);
            // Needs controller_ and settings_ to be set above, because the OnVote branch reads the
            // contest number through the controller.
            SetDelegateSubButton();

            // ボタンの色は
            // チケット持っていて、期間中。ならac
            var seq_list = new List<Coroutine>();
            // The coroutines are all started first and awaited afterwards, so the texture loads
            // and activation run side by side, and the loop ends only when all of them have
            // finished.
            seq_list.Add(StartCoroutine(SetActiveButton(ctrl.is_active_main_button)));

            if(controller_.is_contest_event)
            {
                seq_list.Add(StartCoroutine(LoadTexture(binder_item_bg_, "Events_txt_02.png")));
                seq_list.Add(StartCoroutine(LoadTexture(sub_binder_tex_, "Events_btn_rank.png")));
                contest_obj.Setup(controller_);
            }

            foreach(var seq in seq_list)
            {
                yield return seq;
            }
        }

        public void SetDelegate(ButtonTemplate.DelegateFlag main)
        {
            button_.SetDelegate(main);
        }

        public void SetPosition(float x, float y)
        {
            parent_.localPosition = new Vector3(x, y, 0f);
        }

        public void Clear()
        {
            button_.DelegateClear();
            sub_button_.DelegateClear();
            settings_ = null;

            parent_ = null;
            button_ = null;
            sub_button_ = null;
            label_vote_item_name_ = null;
            label_vote_item_num_ = null;
            binder_tex_ = null;
        }

        public IEnumerator SetupVoteSelection()
        {
            if (!init_vote_)
            {
                // The arcana list is built only once, and later calls just wait a frame.
                // init_vote_ is set after that frame, so is_init_vote stays false while the first
                // build runs.
                yield return StartCoroutine(contest_obj.OpenArcanaList(this));
            }

            yield return 0;
            init_vote_ = true;
        }

	    public void OpenVoteSelection(List<ArcanaData> vote_list, bool visible_vote = true)
	    {
            if (controller_ != null && contest_obj != null && contest_obj.isActiveAndEnabled)
		    {
                contest_obj.arcana_list.ActiveArcanaList(vote_list, visible_vote);
		    }
	    }

        public void CloseVoteSelection()
        {
            if (controller_ != null && contest_obj != null && contest_obj.isActiveAndEnabled)
            {
                contest_obj.arcana_list.ActiveArcanaList(null, false);
            }
        }

        public void SetActiveVoteRewardButton(bool active, bool layer = false)
        {
            if (controller_ != null && contest_obj != null && contest_obj.isActiveAndEnabled)
            {
                contest_obj.SetActiveVoteRewardButton(active, layer);
            }
        }

        public void SetActiveCardCollider(bool active)
        {
            if (controller_ != null && contest_obj != null && contest_obj.isActiveAndEnabled)
            {
                contest_obj.arcana_list.SetActiveListCollider(active);
            }
        }

        public void OpenPop(bool visible_vote_list = true)
        {
            if (controller_ != null && contest_obj != null && contest_obj.isActiveAndEnabled)
            {
                string item_str = string.Empty;
                string num_str = string.Empty;

                if (visible_vote_list)
                {
                    var list = contest_obj.arcana_list.vote_temp_list;
                    // Sorts in place by ascending arcana_id, so the order of the stored temp list
                    // changes too.
                    list.Sort((a, b) => a.arcana_id - b.arcana_id);
                    foreach(var vote in list)
                    {
                        item_str += vote.name + "\n";
                        num_str += string.Format(controller_.GetEventTextBack("EVENT_CONTEST_VOTE_NUM_FMT"), vote.number) + "\n";
                    }
                    // Drops the trailing newline. Example: votes named A and B build "A\nB\n",
                    // which is trimmed to "A\nB"; the count lines are trimmed the same way.
                    if (item_str.Length > 1) item_str = item_str.Substring(0, item_str.Length - 1);
                    if (num_str.Length > 1) num_str = num_str.Substring(0, num_str.Length - 1);
                }
                else
                {
                    var temp = controller_.GetEventTextBack("EVENT_VOTE_ACHIEVED_REWARD_ITEM");
                    var list = contest_obj.arcana_list.vote_arcana_list.arcana_data_list;
                    var my_arcana = list.Find(p => p.id == contest_obj.arcana_list.select_arcana_id);
                    if (my_arcana != null)
                    {
                        item_str = string.Format(temp, rank_text[my_arcana.rank], my_arcana.name, string.Empty);
                        // Keeps only the text before the last "×", so the localized template must
                        // contain that sign or Substring throws. num_str stays empty in this
                        // branch.
                        item_str = item_str.Substring(0, item_str.LastIndexOf("×"));
                    }
                }

                contest_obj.OpenPop(item_str, num_str);
            }
        }

        public void ClosePop()
        {
            if (controller_ != null && contest_obj != null && contest_obj.isActiveAndEnabled)
            {
                contest_obj.OpenPop(null, null);
            }
        }

        void OnVoteSubButton(int contest_number)
        {
            // The URL key is built from the contest number, so contest 3 looks up
            // "OfficialEventVote3". Browser entries open outside the app, and the rest open in the
            // controller's webview.
            var url = URLList.GetUrl("OfficialEventVote" + contest_number);
            Debug.LogFormat("OnVoteSubButton : {0}", url.GetURL());

            if (url.GetViewType() == URL.ViewType.Browser)
            {
                Application.OpenURL(url.GetURL());
            }
            else
            {
                controller_.ShowWebview(url.GetURL(), null);
            }
        }

        public IEnumerator SetActiveButton(bool active)
        {
            // With no settings the function type is empty, which falls to the default branch and
            // marks the button inactive.
            return SetActiveButton(settings_ == null ? string.Empty : settings_.buttonInfo.function, active);
        }

        IEnumerator SetActiveButton(string func_type, bool active)
        {
            // An inactive object cannot run coroutines, so this returns without changing
            // active_button_ or the texture.
            if (!gameObject.activeSelf) yield break;

            string tag = string.Empty;
            switch (func_type)
            {
                case "OnVote":
                    tag = "EVENT_CONTEST_ITEM_NAME";
                    label_vote_item_name_.text = controller_.GetEventTextBack(tag);

                    tag = "EVENT_CONTEST_ITEM_NUM_FMT";
                    int now = controller_.contest_ticket;
                    int vote = controller_.vote_total_num;
                    label_vote_item_num_.text = string.Format(controller_.GetEventTextBack(tag), now, vote);
                    // Example: active true with 0 tickets gives false, and with 2 tickets gives
                    // true. The label shows the tickets held and the vote total through the
                    // localized format.
                    active_button_ = active && now > 0;
                    break;

                case "OnHappyNewYear2017":
                    active_button_ = active;
                    break;

                default:
                    active_button_ = false;
                    break;
            }

            var tex_name = active_button_ ? settings_.buttonInfo.enable : settings_.buttonInfo.disable;
            yield return StartCoroutine(LoadTexture(binder_tex_, tex_name));
        }

        void SetDelegateSubButton()
        {
            int return_flag = 0;
            ButtonTemplate.DelegateFlag delegate_flag = null;

            switch (settings_.buttonInfo.function)
            {
                case "OnVote":
                    delegate_flag = OnVoteSubButton;
                    // The delegate takes a contest number, and return_flag is set to the contest
                    // object's number alongside it. Other function types leave the sub button with
                    // no delegate and a flag of 0.
                    return_flag = contest_obj.contest_number;
                    break;

                case "OnHappyNewYear2017":
                    delegate_flag = null;
                    break;

                default:
                    delegate_flag = null;
                    break;
            }

            sub_button_.SetDelegate(delegate_flag);
            sub_button_.return_flag = return_flag;
        }

        IEnumerator LoadTexture(SetBinderTexture binder, string in_file_name)
        {
            return binder.LoadTexture(in_file_name,
                (SetBinderTexture p) =>
                {
                    // After loading, the widget takes the texture's pixel size and any BoxCollider
                    // is resized to match. Example: a 256×64 texture gives a 256×64 widget and a
                    // collider of (256, 64, 0), so the touch area follows the image.
                    p.Apply();
                    p.ui_tex.width = p.ui_tex.mainTexture.width;
                    p.ui_tex.height = p.ui_tex.mainTexture.height;
                    var coll = p.GetComponent<BoxCollider>();
                    if (coll != null)
                    {
                        coll.size = new Vector3(p.ui_tex.width, p.ui_tex.height, 0);
                    }
                }
            );
        }
    }
}

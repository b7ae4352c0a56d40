using UnityEngine;
using System.Collections;
using Academy.UI;
using Academy.Common;
using Academy.CharacterAvatar;

namespace Academy.CharacterDetail
{
    /// <summary>
    /// The avatar of the detail screen: builds the shown character's picture, follows the swipe
    /// through its drag target and opens the zoom view when tapped.
    /// </summary>
    public class CharacterDetailAvater : CharacterDetailBase
    {
        [SerializeField]
        CharacterCoordinator character_coordinator_;

        [SerializeField]
        UITexture texture_;

        [SerializeField]
        UIPanel panel_;

        [SerializeField]
        UIDragObject drag_obj_;

        [SerializeField]
        CharacterDetailUICenterOnChild center_;

        [SerializeField]
        MoveCurveAnimation move_animation_;

        [SerializeField]
        DecisionButton avater_button_;

        [SerializeField]
        BoxCollider box_collider_;

        [SerializeField]
        int drag_min_ = 0;

        [SerializeField]
        int drag_max_ = 100;

        bool is_coordinator_init_ = false;

        public UITexture texture { get { return texture_; } }

        public UIDragObject drag_obj { get { return drag_obj_; } }

        public CharacterDetailUICenterOnChild center { get { return center_; } }

        public MoveCurveAnimation move_animation { get { return move_animation_; } }

        public DecisionButton avater_button { get { return avater_button_; } }

        public BoxCollider box_collider { get { return box_collider_; } }

        public override void Initialize()
        {
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }

        public override void Release()
        {
            if (is_coordinator_init_)
            {
                character_coordinator_.Dispose();
                is_coordinator_init_ = false;
            }
            avater_button_.DelegateClear();
        }

        /// <summary>
        /// Builds the picture of the shown character from the parts it displays, then calls
        /// in_end. The player's own detail uses the player's own coordinate.
        /// </summary>
        public IEnumerator LoadResorce(API.ClassMateData in_data, System.Action in_end)
        {
            if (!is_coordinator_init_)
            {
                character_coordinator_.Init(false);
                is_coordinator_init_ = true;
            }

            if (in_data.userId == GameSystem.user.parameter.user_id)
            {
                character_coordinator_.CustomAvatar();
            }
            else
            {
                character_coordinator_.DefalutAvatar();
                API.ClassMateData.EquipmentsData l_parts = in_data.equipmentsDisplay;
                if (l_parts != null)
                {
                    API.ClassMateData.BodyPartData[] l_list = {
                        l_parts.wand, l_parts.overcoat, l_parts.wear, l_parts.shoes,
                        l_parts.accessory_hair, l_parts.accessory_eye, l_parts.accessory,
                        l_parts.mascot_topR, l_parts.mascot_topL, l_parts.mascotR, l_parts.mascotL,
                    };
                    foreach (var part in l_list)
                    {
                        if (part != null)
                        {
                            character_coordinator_.SetAvatarData(new AvatarData(part.equipId.ToString()));
                        }
                    }
                }
            }

            yield return StartCoroutine(character_coordinator_.LoadBind());
            yield return StartCoroutine(character_coordinator_.MakeTex(null));

            box_collider_.enabled = true;
            in_end();
        }

        /// <summary>
        /// Places the avatar on the page it belongs to: in_left puts it on the first centre target,
        /// otherwise the second. in_reset_drag also sends the drag target to the matching end.
        /// The placement is the same for the player and for others.
        /// </summary>
        public void SetAvaterInitPosition(bool in_left, bool in_reset_drag, bool in_is_myself = false)
        {
            transform.localPosition = center_.GetTargetTransform(in_left ? 0 : 1).localPosition;

            if (in_reset_drag)
            {
                Vector3 pos = drag_obj_.target.localPosition;
                pos.x = in_left ? drag_max_ : drag_min_;
                drag_obj_.target.localPosition = pos;
            }
        }

        public void SetAvaterSortOrder(int in_sort_order)
        {
            panel_.sortingOrder = in_sort_order;
        }

        void OnDestroy()
        {
            character_coordinator_ = null;
            texture_ = null;
            drag_obj_ = null;
            center_ = null;
            move_animation_ = null;
            avater_button_ = null;
            box_collider_ = null;
        }
    }
}

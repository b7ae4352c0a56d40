/*
 * Scene controller that builds the exchange holder from a prefab under its own transform and keeps
 * the data the state machine passes between states: fetched rates, the chosen rate and the
 * exchange result. The state machine sets the start action; EndState invokes the end action
 * without a check, so outside code must assign it first.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.AmuletExChange
{
    public class AmuletExChangeController : SceneControllerBase
    {
        [SerializeField]
        AmuletExChangeHolder amulet_ex_change_holder_prefab_;
        public System.Action amulet_ex_change_start_action { get; set; }
        public System.Action amulet_ex_change_end_action { get; set; }
		public API.AmuletChangeInfoData amulet_change_info_data { get; set; }
		public API.AmuletExChangeData amulet_ex_change_data { get; set; }

        public AmuletExChangeHolder amulet_ex_change_holder { get; private set; }
		public API.AmuletChangeInfoData.ExChangeRate select_ex_change_data { get; set; }
		public API.AmuletExChangeData result_ex_change_data { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            amulet_ex_change_holder = CreateObject<AmuletExChangeHolder>(amulet_ex_change_holder_prefab_, transform);
            amulet_ex_change_holder.Initialize();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void ChangeScene()
        {
            base.ChangeScene();
        }

        /// <summary>
        /// Instantiates the prefab, parents it to root and resets local position to zero and scale
        /// to one, so the object sits at the parent's origin.
        /// </summary>
        private T CreateObject<T>(T prefab, Transform root) where T : MonoBehaviour
        {
            var created_object = GameObject.Instantiate(prefab) as T;
            Transform t = created_object.transform;
            t.parent = root;
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;

            return created_object;
        }

    }
}

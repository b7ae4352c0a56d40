/*
 * Builds the controller for the profile scene. Initialize runs the base setup, registers a pool
 * under the runtime type name, and instantiates the character detail controller from its prefab as
 * a child, so character_detail_contrller exists only after Initialize has run.
 */
using UnityEngine;

namespace Academy.Profile
{
    public class ProfileContrller : Academy.Common.SceneControllerBase
    {
        #region serialize fields
        [SerializeField]
        private CharacterDetail.CharacterDetailController character_detail_contrller_prefab_;
        #endregion
        #region public methods

        public CharacterDetail.CharacterDetailController character_detail_contrller { get; private set; }
        #endregion
        #region base class methodse

        public override void Initialize()
        {
            base.Initialize();
            PoolCreate(GetType().ToString(), gameObject, true);
            character_detail_contrller = Instantiate(character_detail_contrller_prefab_);
            // Assigning transform.parent keeps the world scale, so the local scale is set back to
            // one right after.
            character_detail_contrller.transform.parent = transform;
            character_detail_contrller.transform.localScale = Vector3.one;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void ChangeScene()
        {
            base.ChangeScene();
        }
        #endregion
    }    
}

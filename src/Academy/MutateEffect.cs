/*
 * Loads one arcana variation effect prefab on demand from a CRI archive and keeps it as a child of
 * this component's object. Create runs CreateInner as a coroutine. CreateInner returns early when
 * the effect already exists; otherwise it binds the archive once, loads the effect file, builds an
 * AssetBundle from its bytes, instantiates the prefab, attaches an EffectDepthSet and then calls
 * on_end. SetDepth and SetActive do nothing until that load has succeeded.
 */
using System.Collections;
using Academy.Common;
using CRI;
using UnityEngine;

namespace Academy
{
    namespace Arcana
    {
        public class MutateEffect : MonoBehaviour
        {
            /// <summary>
            /// Name of the file loaded from the archive, and the key looked up in load_files
            /// afterwards.
            /// </summary>
            private const string kEffectName = "ef_arcana_variation_00";

            private GameObject object_ = null;
            private EffectDepthSet effect_depth_ = null;
            /// <summary>
            /// Kept across calls, so a retry after a failed load skips binding and only repeats
            /// LoadFile.
            /// </summary>
            private BindModule binder_ = null;

            #region public methods

            /// <summary>
            /// Loading runs as a coroutine, so on_end fires later, once the effect exists, is
            /// already present, or has failed to load.
            /// </summary>
            public void Create(int depth, System.Action on_end)
            {
                StartCoroutine(CreateInner(depth, on_end));
            }

            public void SetDepth(int depth)
            {
                if (null == this.effect_depth_)
                {
                    return;
                }
                this.effect_depth_.ReSetQueue(depth);
            }

            public void SetActive(bool active)
            {
                if (null == this.object_)
                {
                    return;
                }
                this.object_.SetActive(active);
            }

            #endregion

            #region private methods

            private IEnumerator CreateInner(int depth, System.Action on_end)
            {
                // Calls made after a successful load only update the depth and report completion.
                if (null != this.object_)
                {
                    this.SetDepth(depth);
                    if (null != on_end)
                    {
                        on_end();
                    }
                    yield break;
                }

                if (null == this.binder_)
                {
                    // Create binder.
                    this.binder_ = new BindModule();
                    string file_name = "ArcanaEffectAndroid.cpk";
                    string install_path = BindModule.installTargetPath;
                    yield return StartCoroutine(this.binder_.BindCpk(this, install_path, file_name, false, null));
                }

                // Load cpk file.
                yield return StartCoroutine(this.binder_.LoadFile(this, kEffectName));

                // On a load failure the coroutine ends here, after on_end is invoked.
                if (!this.binder_.load_files.ContainsKey(kEffectName))
                {
                    Debug.LogErrorFormat("Failed to load file({0})", kEffectName);
                    if (null != on_end)
                    {
                        on_end();
                    }
                    yield break;
                }

                byte[] bytes = this.binder_.load_files[kEffectName];
                AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
                GameObject go = bundle.LoadAsset<GameObject>("ef_arcana_variation_00.prefab");
                this.object_ = Instantiate(go) as GameObject;
                // Passing false keeps the prefab's local position, rotation and scale relative to
                // this object.
                this.object_.transform.SetParent(this.transform, false);
                this.effect_depth_ = this.object_.AddComponent<EffectDepthSet>();
                this.SetDepth(depth);
                // Unload(false) releases the bundle's data but leaves the already instantiated
                // effect in place.
                bundle.Unload(false);

                // Disposed only on success; the failure branch above keeps the binder for another
                // attempt.
                this.binder_.Dispose();
                if (null != on_end)
                {
                    on_end();
                }
            }

            #endregion

            #region MonoBehaviour methods

            void Awake()
            {
                // Keeps this component, and the effect parented under it, alive across scene
                // loads.
                DontDestroyOnLoad(this.gameObject);
            }

            #endregion
        }
    }
}

/*
 * Loads the prophecy screen's effect prefabs from a CRI package into a name-keyed table used for
 * pooled spawning. LoadEffectCri binds the package, registers five prefab names under four bundle
 * paths, loads each bundle in turn, then disposes the binder. LoadCRI reads only names not yet in
 * the table, and unloads each bundle while keeping its loaded prefabs. Create and CreateSetDepht
 * spawn copies through the scene controller's pool, so they need LoadEffectCri to have finished.
 */
namespace Academy.Prophecy
{
    using Academy.Common;
    using Academy.GameData;
    using CRI;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class ProphecyEffectManager : MonoBehaviour
    {
        /// <summary>
        /// エフェクトデータ
        /// </summary>
        public class BundlePathData
        {
            public string BundleURL;    //!< データURL
            public List<string> AssetNames = new List<string>();    //!< アセット名
        }

        /// <summary>
        /// Set by SetCRI and released by DisposeBinder; LoadCRI reads binder_.load_files between
        /// those two calls.
        /// </summary>
        private BindModule binder_;

        //情報面を結合して持つ構造
        private List<BundlePathData> path_datas_ = new List<BundlePathData>();

        //ロードをした結果からアクセス用のテーブルに
        private Dictionary<string, Transform> effect_table_ = new Dictionary<string, Transform>();

        //表層のパスを求めておく
        private string path_top_;

        /// <summary>
        /// エフェクトCRIのロード
        /// </summary>
        public IEnumerator LoadEffectCri()
        {
            // All loading runs as coroutines on GameSystem.scene_controller rather than on this
            // component.
            yield return GameSystem.scene_controller.StartCoroutine(SetCRI());

            SetLoadBundle("ef_answer_flameflash", "ef_answer_flameflash");
            SetLoadBundle("ef_answer_flash", "ef_answer_flash");
            SetLoadBundle("ef_answer_prophecy", "ef_answer_prophecy_00");
            SetLoadBundle("ef_answer_prophecy", "ef_answer_prophecy_01");
            SetLoadBundle("ef_answer_jan_hint", "ef_answer_jan_hint");

            yield return GameSystem.scene_controller.StartCoroutine(LoadEffectAll());

            // The binder is disposed only after every bundle has been read.
            DisposeBinder();
        }

        // ロード情報の登録
        public void SetLoadBundle(string bundle_name, string prefab_name)
        {
            // The bundle key is path_top_ followed by the bundle name; registrations with the same
            // key share one entry.
            var bundle_path = path_top_ + bundle_name;

            BundlePathData bp;
            // For a known path, the prefab name is added unless already listed, so registering the
            // same pair twice has no effect; an unknown path gets a new entry.
            if (path_datas_.Count > 0 && path_datas_.Exists((x) => x.BundleURL == bundle_path))
            {
                // 既に存在している場合
                bp = path_datas_.Where((x) => x.BundleURL == bundle_path).ToList()[0];
                if (bp.AssetNames.Exists((x) => x == prefab_name))
                {
                    // 既に存在している場合
                    return;
                }
            }
            else
            {   // 存在していない場合
                bp = new BundlePathData();
                bp.BundleURL = bundle_path;
                path_datas_.Add(bp);
            }

            // 登録
            bp.AssetNames.Add(prefab_name);
        }

        /// <summary>
        /// 登録されている情報を読み込みテーブルに集める
        /// </summary>
        public IEnumerator LoadEffectAll()
        {
            foreach (var data in path_datas_)
            {
                yield return GameSystem.scene_controller.StartCoroutine(LoadEffect(data));
            }
        }

        /// <summary>
        /// 生成しておく
        /// </summary>
        public void CreateAll()
        {
            foreach (var data in path_datas_)
            {
                foreach (var name in data.AssetNames)
                {
                    Create(name);
                }
            }
        }

        /// <summary>
        /// エフェクト生成
        /// </summary>
        /// <param name="name">prefabの名前</param>
        public Transform Create(string name)
        {
            // The table is indexed directly, so a name that failed to load or was never registered
            // throws KeyNotFoundException.
            var trans = GameSystem.scene_controller.PoolObjectCreate(effect_table_[name]);
            return trans;
        }
        public Transform CreateSetDepht(string name, int depth, int sort_order = 0)
        {
            var trans = GameSystem.scene_controller.PoolObjectCreate(effect_table_[name]);
            // Adds EffectDepthSet to the spawned copy and sets its queue to depth.
            var effect = trans.gameObject.AddComponent<EffectDepthSet>();
            effect.ReSetQueue(depth);

            return trans;
        }

        /// <summary>
        /// CRIを解放する
        /// </summary>
        public void DisposeBinder()
        {
            binder_.Dispose();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// パスの読み込み
        /// </summary>
        /// <param name="data">データ</param>
        protected IEnumerator LoadEffect(BundlePathData data)
        {
            yield return GameSystem.scene_controller.StartCoroutine(LoadCRI(data));
        }

        /// <summary>
        /// Only the binder's bind step is awaited here; LoadCRI reads files through the same binder
        /// later.
        /// </summary>
        protected virtual IEnumerator SetCRI()
        {
            binder_ = new BindModule();

            {
                var file = "ProphecyEffectAndroid.cpk";
                var path = BindModule.installTargetPath;

                yield return GameSystem.scene_controller.StartCoroutine(binder_.BindCpk(GameSystem.scene_controller, path, file, false, null));
            }
        }

        protected IEnumerator LoadCRI(BundlePathData data)
        {
            var names = new List<string>();
            foreach (var name in data.AssetNames)
            {
                try
                {
                    // Only names not yet in the table are collected; if none remain, the bundle
                    // file is not loaded at all.
                    if (!effect_table_.ContainsKey(name))
                    {
                        names.Add(name);
                    }
                }
                catch
                {
                    Debug.LogError("error assset bundle load");
                }
            }

            //リストに入れようと追加する物があるか
            if (names.Count > 0)
            {
                yield return GameSystem.scene_controller.StartCoroutine(binder_.LoadFile(GameSystem.scene_controller, data.BundleURL));   //!< URLから呼び出す

                //ロードしたバイナリ
                if (binder_.load_files.ContainsKey(data.BundleURL))
                {
                    // The bundle is built from the bytes the binder stored under the bundle URL;
                    // if no such entry exists, nothing is added.
                    var bytes = binder_.load_files[data.BundleURL];

                    //バンドルへ
                    var bundle = AssetBundle.CreateFromMemoryImmediate(bytes);

                    foreach (var name in names)
                    {
                        if (!effect_table_.ContainsKey(name))
                        {
                            try
                            {
                                //そこから読み込んで移動行列をディクショナリークラスに登録
                                Object obj = bundle.LoadAsset((name + ".prefab"));
                                var gameobj = obj as GameObject;
                                var trans = gameobj.transform;
                                effect_table_.Add(name, trans);
                            }
                            catch
                            {
                                Debug.LogWarning("error load effect: " + name);
                            }
                        }
                    }
                    // Unload(false) frees the bundle but leaves the already loaded prefabs
                    // referenced by effect_table_ usable.
                    bundle.Unload(false);
                }
            }

        }

        protected void SetLayer(Transform in_parent, int layer)
        {

            // Returns at once when the given object already has the layer, leaving its subtree
            // untouched. Otherwise each child is first processed recursively and then given the
            // layer; the starting object's own layer is not set here.
            if (in_parent.gameObject.layer == layer)
            {
                return;
            }
            for (int i = 0; i < in_parent.childCount; i++)
            {
                var childTransform = in_parent.GetChild(i);

                SetLayer(childTransform, layer);

                childTransform.gameObject.layer = layer;
            }
        }
    }
}

using UnityEngine;
using System.Collections;

namespace Academy.Common
{
	/// <summary>
	/// Loads an effect's asset bundle out of an effect package (cpk) in the install folder.
	/// </summary>
	public static class EffectForAssetBundle
	{
		/// <summary>
		/// Binds cpk_name, reads "effect/&lt;bundle name&gt;" from it and hands the bundle to
		/// callback. A file that cannot be read calls nothing, so callers retry.
		/// </summary>
		public static IEnumerator LoadAssetBundle(CRI.BindModule binder, MonoBehaviour mono, string cpk_name, string bundle_name, System.Action<AssetBundle> callback)
		{
			yield return mono.StartCoroutine(binder.BindCpk(mono, CRI.BindModule.installTargetPath, cpk_name));

			string bundle_path = "effect/" + bundle_name.ToLower();
			yield return mono.StartCoroutine(binder.LoadFile(mono, bundle_path));
			if (!binder.load_files.ContainsKey(bundle_path))
			{
				Debug.LogWarning(bundle_path);
				yield break;
			}

			byte[] bytes = binder.load_files[bundle_path];
			binder.RemoveFile(bundle_path);

			AssetBundleCreateRequest request_bundle = AssetBundle.CreateFromMemory(bytes);
			while (!request_bundle.isDone)
			{
				yield return null;
			}
			callback(request_bundle.assetBundle);
		}
	}
}

/*
 * Fetches encrypted high-quality arcana images from the CDN and keeps a small in-memory cache of
 * decoded textures for the arcana book. Initialize must run first: it fills a map from each
 * entry's bare file name to its resource code, and Download looks names up in that map. Download
 * returns a cached texture when a slot matches the full resource path. Otherwise it downloads,
 * decrypts and decodes the image into a cache slot, then reports through the success or failure
 * callback. The cache list is kept sorted newest first, so its last entry is the least recently
 * used; Release and OnDestroy destroy the cached textures.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy.ArcanaBook
{
	public class HighQualityArcanaDownloader : MonoBehaviour
	{
		/// <summary>
		/// Seconds Download waits for the request before giving up. It is compared against
		/// Time.time, so it follows scaled game time.
		/// </summary>
		[SerializeField]
		private float    time_out_ = 30.0f;

		//! キャッシュ件数
		const int CASH_MAX = 5;

		private const string ARCANA_BOOK = "arcanabook_highquality";

		/// <summary>
		/// One cache slot: a decoded texture, the full resource path it came from, and the time it
		/// was last served, which orders the cache.
		/// </summary>
		public class HighQualityArcanaCashData
		{
			public Texture2D	texture_;
			public long			update_time_unix_;
			public string		filename_	= string.Empty;
		}

		//! 図鑑に表示するための高品質のアルカナのデータ
		private Dictionary<string, ResourceManager.ResourceCode> arcana_book_highquality_data_map_ = new Dictionary<string, ResourceManager.ResourceCode>();

		// ハイクオリティのアルカナキャッシュデータ
		private List<HighQualityArcanaCashData> highquality_arcana_cash_data_list_ = new List<HighQualityArcanaCashData>();


		/// ────────────────────────────────
		/*! @brief	初期化
		═════════════════════════════════ */
		public void Initialize()
		{
			var code_list = Academy.Common.JsonControl.ToObject<ResourceManager.ResourceCode[]>(ResourceManager.GetDecryptCodeData(ARCANA_BOOK));
			foreach (var code in code_list)
			{
				// The key is the part after the last '/', so "a/b/c.png" gives start_index 4 and
				// the key "c.png". With no '/', LastIndexOf returns -1 and the whole name is kept.
				// Dictionary.Add throws if two entries share a bare name.
				int start_index = (code.file_name.LastIndexOf('/') + 1);
				string arcana_file_name = code.file_name.Substring(start_index, code.file_name.Length - start_index);
				arcana_book_highquality_data_map_.Add(arcana_file_name, code);
			}
		}

		/// ────────────────────────────────
		/*! @brief	ダウンロード
		*	@param	名前
		*	@param	成功した際の処理
		*	@param	失敗した際の処理
		═════════════════════════════════ */
		public IEnumerator Download(string in_filename, System.Action<Texture2D> in_success, System.Action in_failure)
		{
			Resources.UnloadUnusedAssets();
			ResourceManager.ResourceCode arcana_code;
			if (arcana_book_highquality_data_map_.ContainsKey(in_filename))
			{
				arcana_code = arcana_book_highquality_data_map_[in_filename];
			}
			else
			{
				// 指定したファイルがみつからなかった
				in_failure();
				yield break;
			}

			// The cache is matched on the full path from the map, not the bare name the caller
			// passed. A hit refreshes the slot's time, re-sorts it to the front and returns
			// without downloading.
			HighQualityArcanaCashData cash_data = GetRegisteredTexture(arcana_code.file_name);
			if(cash_data != null)
			{
				UpdateHighQualityArcanaCashData(cash_data, arcana_code.file_name);
				in_success(cash_data.texture_);
				yield break;
			}
			// The version is appended as a query string, so a new version yields a different URL.
			string url = GameConfig.CDNServerPath + "/" + arcana_code.file_name + "?" + arcana_code.version.ToString();

			float request_time = Time.time;
			using (WWW www = new WWW(url))
			{
				// Yields one frame at a time until the request finishes or time_out_ elapses.
				// Breaking out leaves isDone false, which the timeout check below catches after
				// the error check.
				while(!www.isDone) 
				{
					if (Time.time - request_time < time_out_)
					{
						yield return null;
                    }
					else
					{
						break;
					}
				}

				if (!string.IsNullOrEmpty(www.error))
				{
					in_failure();
					yield break;
				}

				if (!www.isDone)
				{
					// タイムアウトエラー
					in_failure();
					yield break;
				}

				if (www.bytes.Length <= 0)
				{
					in_failure();
					yield break;
				}

				byte[] texture_data = Decryption(www.bytes, arcana_code.init_vector, arcana_code.pass_key);
				// Below CASH_MAX a new slot is appended. Once the cache is full, the last slot
				// (the least recently used after the newest-first sort) is overwritten. Either way
				// the slot to fill is the last one, so a sixth distinct image reuses the slot
				// served longest ago.
				if(highquality_arcana_cash_data_list_.Count < CASH_MAX)
				{
					highquality_arcana_cash_data_list_.Add(new HighQualityArcanaCashData(){
						texture_ = new Texture2D(1, 1, TextureFormat.ARGB32, false),
						filename_ = arcana_code.file_name,
						update_time_unix_ = Academy.Common.TimeUtility.Now(),
					});
				}
				
				HighQualityArcanaCashData cash = highquality_arcana_cash_data_list_[highquality_arcana_cash_data_list_.Count - 1];
				if (!cash.texture_.LoadImage(texture_data))
				{
					in_failure();
					yield break;
				}

				if (in_success != null)
				{
					// Stamping the slot with the new path and time moves it to the front, and an
					// overwritten slot stops matching its old path.
					UpdateHighQualityArcanaCashData(cash, arcana_code.file_name);

					cash.texture_.Apply();
					in_success(cash.texture_);
				}
			}
		}

		/// ────────────────────────────────
		/*! @brief	リソース解放
		═════════════════════════════════ */
		public void Release()
		{
			// Runtime-created textures have to be destroyed explicitly. The slot objects stay in
			// the list with null textures.
			if (highquality_arcana_cash_data_list_ != null)
			{
				for (int i=0; i<highquality_arcana_cash_data_list_.Count; ++i)
				{
					Destroy(highquality_arcana_cash_data_list_[i].texture_);
					highquality_arcana_cash_data_list_[i].texture_ = null;
				}
			}
			
			Resources.UnloadUnusedAssets();
		}

		/// ────────────────────────────────
		/*! @brief	復号化
		*	@param	復号化するバイナリ
		*	@param	復号化
		*	@param	復号化
		═════════════════════════════════ */
		private byte[] Decryption(byte[] in_texture_data, string in_aes_iv, string in_aes_key)
		{
			// The SecureFile is disposed when the using block ends. The AES instance is keyed with
			// the resource's init vector and pass key before Load writes the plaintext into
			// out_binaly.
			using(Encryption.SecureFile secure = new Encryption.SecureFile())
			{
				byte[] out_binaly = null;
				Encryption.AES aes = new Encryption.AES();
				aes.SetAesKey (in_aes_iv, in_aes_key);
				secure.Load (aes, in_texture_data, out out_binaly);
				return out_binaly;
			}
		}

		/// <summary>
		/// Linear search on the full resource path that returns null when no slot holds it.
		/// </summary>
		private HighQualityArcanaCashData GetRegisteredTexture(string in_filename)
		{
            foreach (HighQualityArcanaCashData item in highquality_arcana_cash_data_list_)
			{
				if(item.filename_ ==  in_filename)
				{
					return item;
				}
			}
			return null;
		}

		private void UpdateHighQualityArcanaCashData(HighQualityArcanaCashData in_cash_data, string in_filename)
		{
			in_cash_data.update_time_unix_ = Academy.Common.TimeUtility.Now();
			in_cash_data.filename_ = in_filename;
			// Sorts newest first: the comparison is positive when b is newer, which places b ahead
			// of a.
			highquality_arcana_cash_data_list_.Sort((a, b) => (int)( b.update_time_unix_ - a.update_time_unix_ ) );
		}

		//! ────────────────────────────────
		/*! 破棄されるときに呼んで欲しい処理
		═════════════════════════════════ */
		void OnDestroy()
		{
			if (arcana_book_highquality_data_map_ != null)
			{
				arcana_book_highquality_data_map_.Clear();
				arcana_book_highquality_data_map_ = null;
			}

			// Release must run before the list is cleared, because it reaches the textures through
			// the list entries.
			Release();

			if (highquality_arcana_cash_data_list_ != null)
			{
				highquality_arcana_cash_data_list_.Clear();
				highquality_arcana_cash_data_list_ = null;
            }
		}
	}
}

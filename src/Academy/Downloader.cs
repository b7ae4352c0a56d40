/*
 * Keeps a local manifest of installed resource files in step with a manifest fetched from the CDN,
 * and installs only the files that changed. LoadResourceList decrypts the saved manifest into
 * current_resource_list. DownloadResourceList fetches the server manifest, and SetResourceList
 * puts each entry that is not current locally into update_resource_list and sums their sizes.
 * Download hands those entries to the shared GameSystem.binder; its per-file callback Installed
 * moves each finished file into place, records the new version and rewrites the manifest. Dispose
 * saves the manifest once more and empties both lists, so it belongs after the last download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using LitJson;

using UnityEngine;

namespace Academy
{
    public class Downloader : IDisposable
    {
        /// <summary>
        /// Runs the coroutines. The constructor that takes only a file name leaves it null, so it
        /// must be set before DownloadResourceList or Download(installComp) runs, for example
        /// through Download(in_mono, installComp).
        /// </summary>
        private MonoBehaviour _mono { get; set; }
        /// <value>The name of the file.</value>
        public string FileName { get; private set; }
        /// <value>The file path.</value>
        public string FilePath
        {
            // The manifest sits directly under the install target and is joined with "/", not with
            // Path.Combine.
            get { return string.Format("{0}/{1}", CRI.BindModule.installTargetPath, FileName); }
        }
        /// <value>The resource list.</value>
        private Dictionary<string, ResourceManager.ResourceCode> current_resource_list = new Dictionary<string, ResourceManager.ResourceCode>();
        public Dictionary<string, ResourceManager.ResourceCode> resource_list
        {
            get { return this.current_resource_list; }
        }
        /// <summary>
        /// Server entries that still need installing, keyed by file name; SetResourceList adds to
        /// it without clearing it, so entries from earlier calls stay.
        /// </summary>
        private Dictionary<string, ResourceManager.ResourceCode> update_resource_list = new Dictionary<string, ResourceManager.ResourceCode>();
        /// <value>The update list.</value>
        public List<string> update_list
        {
            // Returns a fresh copy of the keys, so changing the result leaves the pending set
            // untouched.
            get { return new List<string>(this.update_resource_list.Keys); }
        }
        /// <value>The size of the download total.</value>
        public long download_total_size { get; private set; }

        /// <param name="in_mono">In mono.</param>
        /// <param name="file_name">File name.</param>
        public Downloader(MonoBehaviour in_mono, string file_name)
        {
            // Lets the player keep running while the app is in the background; Dispose sets this
            // back to false.
            Application.runInBackground = true;
            this._mono = in_mono;
            this.FileName = file_name;
            this.download_total_size = 0;
            Debug.Log("Storage Total KB     : " + StorageInfo.GetStorageTotalByte(StorageInfo.UnitByte.kiloByte));
            Debug.Log("Storage Available KB : " + StorageInfo.GetStorageAvailableByte(StorageInfo.UnitByte.kiloByte));
        }
        /// <param name="file_name">File name.</param>
        public Downloader(string file_name)
        {
            Application.runInBackground = true;
            this.FileName = file_name;
            this.download_total_size = 0;
            Debug.Log("Storage Total KB     : " + StorageInfo.GetStorageTotalByte(StorageInfo.UnitByte.kiloByte));
            Debug.Log("Storage Available KB : " + StorageInfo.GetStorageAvailableByte(StorageInfo.UnitByte.kiloByte));
        }
        /// <summary>
        /// Deletes the saved manifest and resets the stored resource version to 0, so on the next
        /// load the local list is empty and every server entry counts as pending.
        /// </summary>
        public static void ClearResourceFile(string file_name)
        {
            var src_path = Path.Combine(CRI.BindModule.installTargetPath, file_name);
            if (File.Exists(src_path))
            {
                File.Delete(src_path);
            }

            GameConfig.game_config_data.resVer = 0;
            GameConfig.SaveGameData();
        }
        /// <summary>
        /// Deletes every listed resource file that resolves inside the install target and resets
        /// the stored version. The entries stay in current_resource_list, but IsSkipDownload
        /// returns false for them once their files are gone, so they are fetched again.
        /// </summary>
        public void ClearResourceFileAll()
        {
            foreach (KeyValuePair<string, ResourceManager.ResourceCode> item in this.current_resource_list)
            {
                // Names that would resolve outside the install folder are passed over instead of
                // deleted.
                if (IsInsideInstallPath(item.Value.file_name) == false)
                {
                    continue;
                }

                var src_path = Path.Combine(CRI.BindModule.installTargetPath, item.Value.file_name);
                Debug.Log(src_path);
                if (File.Exists(src_path))
                {
                    File.Delete(src_path);
                }
            }

            GameConfig.game_config_data.resVer = 0;
            GameConfig.SaveGameData();
        }
        /// <summary>
        /// Order matters here. The manifest is saved while current_resource_list still holds its
        /// entries, and only then are both lists cleared and dropped. The buffer size that Download
        /// raised to 0x5000 goes back to 0x1000.
        /// </summary>
        public void Dispose()
        {
            Application.runInBackground = false;
            GameSystem.binder.SetInstallBufferSize(0x1000);
            this.SaveResourceList();
            this.current_resource_list.Clear();
            this.update_resource_list.Clear();
            this.current_resource_list = null;
            this.update_resource_list = null;
        }
        /// <returns>The download.</returns>
        /// <param name="in_mono">In mono.</param>
        public IEnumerator Download(MonoBehaviour in_mono, CRI.BindModule.InstallComplete installComp)
        {
            this._mono = in_mono;
            // _mono is set first because the inner overload uses it both to run here and to start
            // the install request.
            yield return this._mono.StartCoroutine(this.Download(installComp));
        }
        /// <returns>The download.</returns>
        public IEnumerator Download(CRI.BindModule.InstallComplete installComp)
        {
            Debug.Log("Download Start");

            // The callbacks sit on the shared binder only for the span of this install and are set
            // back to null once the request finishes.
            GameSystem.binder.installComplete = installComp;
            GameSystem.binder.installed = Installed;
            GameSystem.binder.SetInstallBufferSize(0x5000);
            var install_path_list = new List<CRI.BindModule.InstallPath>();
            foreach (var pair in this.update_resource_list)
            {
                // This is checked again because a file may have become current since
                // SetResourceList built the pending set.
                if (this.IsSkipDownload(pair.Value))
                {

                    continue; // 処理スキップ orサーバーとの整合性
                }

                // The request name puts the version after "?". For example, "bgm/a.cpk" at version
                // 7 becomes "bgm/a.cpk?7", and Installed splits the two apart again.
                var filename = string.Format("{0}?{1}", pair.Key, pair.Value.version);

                var install_path = new CRI.BindModule.InstallPath(GameConfig.CDNServerPath, filename);
                install_path_list.Add(install_path);

                // Backslashes become "/" so the last slash marks the folder part, which is created
                // under the install root. A bare name such as "a.cpk" has no slash and needs no
                // folder.
                var dst_path = install_path.cpk_name.Replace("\\", "/");
                var num = dst_path.LastIndexOf("/");
                if (num != -1)
                {
                    dst_path = Path.Combine(CRI.BindModule.installTargetPath, dst_path.Substring(0, num));
                    if (Directory.Exists(dst_path) == false)
                    {
                        Directory.CreateDirectory(dst_path);
                    }
                }
            }

            // Waits until the binder has worked through the whole list; Installed runs for each
            // finished file during this wait.
            yield return this._mono.StartCoroutine(GameSystem.binder.InstallRequest(this._mono, install_path_list));

            GameSystem.binder.installComplete = null;
            GameSystem.binder.installed = null;
        }
        /// <returns>The resource list.</returns>
        public IEnumerator DownloadResourceList()
        {
            // Retries the fetch every 0.2 seconds until the binder holds the manifest. There is no
            // retry limit, so this coroutine does not end while the server stays unreachable.
            while (GameSystem.binder.load_files.ContainsKey(this.FileName) == false)
            {
                yield return this._mono.StartCoroutine(GameSystem.binder.LoadFile(this._mono, GameConfig.CDNServerPath, this.FileName));
                if (GameSystem.binder.load_files.ContainsKey(this.FileName) == false)
                {
                    yield return new WaitForSeconds(0.2f); // Wait
                }
            }

            var utf8_data = Utility.EncodingToUTF8(GameSystem.binder.load_files[this.FileName]);
            List<ResourceManager.ResourceCode> list;
            try
            {
                // A manifest that fails to parse becomes an empty list, so this call queues
                // nothing.
                list = JsonMapper.ToObject<List<ResourceManager.ResourceCode>>(utf8_data);
            }
            catch (JsonException e)
            {
                Debug.LogException(e);
                list = new List<ResourceManager.ResourceCode>();
            }

            yield return this._mono.StartCoroutine(this.SetResourceList(list));

            // Drops the raw manifest from the binder's cache once it has been turned into entries.
            GameSystem.binder.RemoveFile(this.FileName);
        }
        /// <returns>The resource list.</returns>
        /// <param name="list">List.</param>
        public IEnumerator SetResourceList(List<ResourceManager.ResourceCode> list)
        {
            foreach (var code in list)
            {
                // Entries whose os is 997, 998, 999 or 1 are left out of the pending set.
                if (code.os == 997) continue;
                if (code.os == 998) continue;
                if (code.os == 999) continue;
                if (code.os == 1) continue;

                // Rejects names that would land outside the install folder, such as "../x.cpk".
                if (IsInsideInstallPath(code.file_name) == false)
                {
                    Debug.LogWarning("Invalid resource file name : " + code.file_name);
                    continue;
                }

                if (this.IsSkipDownload(code))
                {
                    continue; // 処理スキップ
                }

                // 比較用リストに登録
                if (this.update_resource_list.ContainsKey(code.file_name) == false)
                {
                    this.update_resource_list.Add(code.file_name, code);
                }
            }

            // For example, pending entries of size 100 and 250 give 350. The sum covers everything
            // in update_resource_list, including entries left from earlier calls.
            this.download_total_size = this.update_resource_list.Sum(a => a.Value.size);

            Debug.Log(string.Format("size : {0}\ncount : {1}", this.download_total_size, this.update_resource_list.Count));
            yield break;
        }
        /// <summary>
        /// Fills current_resource_list from the encrypted manifest. With no manifest file, or a
        /// failed decryption, the list stays as it was. Add throws if a name is already present, as
        /// after a second call.
        /// </summary>
        public void LoadResourceList()
        {
            if (IsResourceList() == false) return;

            using (var secure_file = new Encryption.SecureFile())
            {
                // The first 16 characters of the resource key become the IV and the next 16 the
                // key, so the key must be at least 32 characters long.
                var aes_iv = GameConfig.ResourceKey.Substring(0, 16);
                var aes_key = GameConfig.ResourceKey.Substring(16, 16);
                var aes = new Encryption.AES();
                aes.SetAesKey(aes_iv, aes_key);

                byte[] load_bytes;
                secure_file.Load(this.FilePath, aes, out load_bytes);
                // Null means the file was missing or could not be decrypted. GetJson must not run
                // then, because it would decode a null buffer.
                if (load_bytes == null) return;

                var list = secure_file.GetJson<List<ResourceManager.ResourceCode>>();

                foreach (var code in list)
                {
                    this.current_resource_list.Add(code.file_name, code);
                }
            }
        }
        /// <summary>
        /// Writes current_resource_list to FilePath, encrypted with the same IV and key split as
        /// LoadResourceList, replacing the previous file. Installed calls this after each finished
        /// file, so the manifest reflects every file installed so far.
        /// </summary>
        public void SaveResourceList()
        {
            using (var secure_file = new Encryption.SecureFile())
            {
                var aes_iv = GameConfig.ResourceKey.Substring(0, 16);
                var aes_key = GameConfig.ResourceKey.Substring(16, 16);
                var aes = new Encryption.AES();
                aes.SetAesKey(aes_iv, aes_key);

                var list = new List<ResourceManager.ResourceCode>();
                foreach (var item in this.current_resource_list)
                {
                    list.Add(item.Value);
                }

                secure_file.SetJson(list);
                secure_file.Save(this.FilePath, aes);
            }
        }
        public bool IsResourceList()
        {
            return File.Exists(this.FilePath);
        }
        /// <param name="file_name">File name.</param>
        private void Installed(string file_name)
        {
            // file_name arrives as "name?version". For "bgm/a.cpk?7", rsc_name is "bgm/a.cpk", and
            // the downloaded file lies at "bgm/a.cpk_7" until it is moved over "bgm/a.cpk". A name
            // without "?" makes Substring throw.
            var rsc_name = file_name.Substring(0, file_name.LastIndexOf("?"));
            var tmp_path = Path.Combine(CRI.BindModule.installTargetPath, file_name.Replace("?", "_"));
            var dst_path = Path.Combine(CRI.BindModule.installTargetPath, rsc_name);
            // Both paths must stay inside the install folder and the downloaded file must exist
            // before any old copy is deleted and replaced.
            if (IsInsideInstallPath(rsc_name) && IsInsideInstallPath(file_name.Replace("?", "_")) && File.Exists(tmp_path))
            {
                if (File.Exists(dst_path))
                {
                    File.Delete(dst_path);
                }

                File.Move(tmp_path, dst_path);
            }

            // This runs whether or not the move happened. rsc_name must be a key of
            // update_resource_list, as every name built by Download is.
            this.UpdateResourceList(this.update_resource_list[rsc_name]); // 更新
            this.SaveResourceList(); // セーブ
        }
        /// <param name="in_code">In code.</param>
        private void UpdateResourceList(ResourceManager.ResourceCode in_code)
        {
            // Adds the entry or overwrites it, so a newer version replaces the older one.
            this.current_resource_list[in_code.file_name] = in_code; // 更新
        }
        /// <summary>
        /// Returns true only when the file is listed locally, still exists on disk and has the same
        /// version as the server entry. For example, local version 3, server version 3 and the file
        /// present give true. If the file was deleted, or the server has version 4, the result is
        /// false and the file is fetched.
        /// </summary>
        public bool IsSkipDownload(ResourceManager.ResourceCode server_code)
        {
            if (this.current_resource_list.ContainsKey(server_code.file_name) == false)
            {
                return false;
            }

            var local_code = this.current_resource_list[server_code.file_name];
            if (this.IsExist(server_code.file_name) == false)
            {
                return false;
            }

            if (local_code.version == server_code.version)
            {
                return true; //バージョンが同一
            }

            return false;
        }
        private bool IsExist(string file_name)
        {
            var path = Path.Combine(CRI.BindModule.installTargetPath, file_name);
            return File.Exists(path);
        }
        /// <summary>
        /// Take the root "/data/res": "a/b.cpk" resolves to "/data/res/a/b.cpk" and passes, while
        /// "../b.cpk" resolves to "/data/b.cpk" and fails.
        /// </summary>
        private static bool IsInsideInstallPath(string relative_path)
        {
            if (string.IsNullOrEmpty(relative_path)) return false;
            try
            {
                var base_path = CRI.BindModule.installTargetPath;
                // An empty install target falls back to the current working directory.
                var root = Path.GetFullPath(string.IsNullOrEmpty(base_path) ? "." : base_path);
                var full = Path.GetFullPath(Path.Combine(root, relative_path));
                // The trailing separator keeps a sibling such as "/data/res2" from matching the
                // root "/data/res".
                root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return full.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

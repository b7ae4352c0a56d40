using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

namespace CRI
{
    /// <summary>
    /// Binds packed files (cpk) to one CriFsBinder, loads single files into load_files, and
    /// installs files from a server into installTargetPath.
    /// </summary>
    public class BindModule : IDisposable
    {
        /// <summary>
        /// Called once when an install request has finished every file.
        /// </summary>
        public delegate void InstallComplete();

        /// <summary>
        /// Called after each installed file, with the name as requested (version query included).
        /// </summary>
        public delegate void Installed(string file_name);

        /// <summary>
        /// One file to install: the server folder and the file name below it.
        /// </summary>
        public class InstallPath
        {
            public string url;
            public string cpk_name;

            public InstallPath(string in_url, string in_cpk_name)
            {
                url = in_url;
                cpk_name = in_cpk_name;
            }
        }

        private const string SaveDataFolder = "save";

        private CriFsBinder binder_ = null;
        private Dictionary<string, uint> bind_list_ = new Dictionary<string, uint>();
        private Dictionary<string, byte[]> load_files_ = new Dictionary<string, byte[]>();
        private int installer_size_ = 1;
        private int install_progress_ = 0;
        private bool is_install_ = false;

        public InstallComplete installComplete = null;
        public Installed installed = null;

        /// <summary>
        /// Files shipped with the application.
        /// </summary>
        public static string streamingAssetPath
        {
            get { return Application.streamingAssetsPath; }
        }

        /// <summary>
        /// Where downloaded resources are installed.
        /// </summary>
        public static string installTargetPath
        {
            get { return Application.persistentDataPath; }
        }

        /// <summary>
        /// Where save files are kept; created on first use.
        /// </summary>
        public static string saveDataTargetPath
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, SaveDataFolder);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public CriFsBinder binder
        {
            get { return binder_; }
        }

        /// <summary>
        /// Loaded file bytes by the name given to LoadFile.
        /// </summary>
        public Dictionary<string, byte[]> load_files
        {
            get { return load_files_; }
        }

        /// <summary>
        /// Install progress of the running request, 0 to 100.
        /// </summary>
        public int loading_progress
        {
            get { return install_progress_; }
        }

        public bool isInstall
        {
            get { return is_install_; }
        }

        public BindModule()
        {
            binder_ = new CriFsBinder();
        }

        /// <summary>
        /// Number of files installed at the same time.
        /// </summary>
        public void SetInstallerSize(int in_size)
        {
            installer_size_ = Mathf.Max(1, in_size);
        }

        public void SetInstallBufferSize(int in_size)
        {
            CriFsUtility.SetInstallBufferSize(in_size);
        }

        /// <summary>
        /// Binds the cpk at in_path/cpk_name. A cpk already bound under that name is bound again only
        /// when in_rebind is set.
        /// </summary>
        public IEnumerator BindCpk(MonoBehaviour mono, string in_path, string cpk_name, bool in_rebind = false, Action<bool> in_callback = null)
        {
            if (bind_list_.ContainsKey(cpk_name))
            {
                if (!in_rebind)
                {
                    if (in_callback != null) in_callback(true);
                    yield break;
                }
                RemoveBind(cpk_name);
            }

            string path = Path.Combine(in_path, cpk_name).Replace("\\", "/");
            CriFsBindRequest request = CriFsUtility.BindCpk(binder_, path);
            while (!request.isDone)
            {
                yield return null;
            }

            bool success = string.IsNullOrEmpty(request.error);
            if (success)
            {
                bind_list_[cpk_name] = request.bindId;
            }
            else
            {
                Debug.LogWarning(string.Format("BindCpk failed({0}) : {1}", path, request.error));
            }
            if (in_callback != null) in_callback(success);
        }

        /// <summary>
        /// Loads a file through the bound cpks into load_files.
        /// </summary>
        public IEnumerator LoadFile(MonoBehaviour mono, string file_name)
        {
            CriFsLoadFileRequest request = CriFsUtility.LoadFile(binder_, file_name);
            yield return mono.StartCoroutine(WaitLoad(request, file_name));
        }

        /// <summary>
        /// Loads in_path/file_name directly (a folder or a server address) into load_files.
        /// </summary>
        public IEnumerator LoadFile(MonoBehaviour mono, string in_path, string file_name)
        {
            string path = CombinePath(in_path, file_name);
            CriFsLoadFileRequest request = CriFsUtility.LoadFile(path);
            yield return mono.StartCoroutine(WaitLoad(request, file_name));
        }

        private IEnumerator WaitLoad(CriFsLoadFileRequest request, string file_name)
        {
            while (!request.isDone)
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(request.error) || request.bytes == null)
            {
                Debug.LogWarning(string.Format("LoadFile failed({0}) : {1}", file_name, request.error));
                yield break;
            }
            load_files_[file_name] = request.bytes;
        }

        /// <summary>
        /// Installs one file from in_url into installTargetPath.
        /// </summary>
        public IEnumerator InstallRequest(MonoBehaviour mono, string in_url, string file_name)
        {
            var list = new List<InstallPath>();
            list.Add(new InstallPath(in_url, file_name));
            yield return mono.StartCoroutine(InstallRequest(mono, list));
        }

        /// <summary>
        /// Installs every file of the list, installer_size_ at a time. A name with a version query
        /// ("a.cpk?3") is written as "a.cpk_3"; installed is told the requested name. installComplete
        /// runs once at the end, also for an empty list.
        /// </summary>
        public IEnumerator InstallRequest(MonoBehaviour mono, List<InstallPath> in_list)
        {
            is_install_ = true;
            install_progress_ = 0;

            int total = in_list.Count;
            int done = 0;
            var running = new List<KeyValuePair<InstallPath, CriFsInstallRequest>>();
            var waiting = new Queue<InstallPath>(in_list);

            while (waiting.Count > 0 || running.Count > 0)
            {
                while (waiting.Count > 0 && running.Count < installer_size_)
                {
                    InstallPath item = waiting.Dequeue();
                    string src = CombinePath(item.url, item.cpk_name);
                    string dst = Path.Combine(installTargetPath, item.cpk_name.Replace("?", "_"));
                    string dir = Path.GetDirectoryName(dst);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    running.Add(new KeyValuePair<InstallPath, CriFsInstallRequest>(item, CriFsUtility.Install(src, dst)));
                }

                yield return null;

                float partial = 0f;
                for (int i = running.Count - 1; i >= 0; --i)
                {
                    CriFsInstallRequest request = running[i].Value;
                    if (!request.isDone)
                    {
                        partial += request.progress;
                        continue;
                    }

                    InstallPath item = running[i].Key;
                    running.RemoveAt(i);
                    done++;
                    if (!string.IsNullOrEmpty(request.error))
                    {
                        Debug.LogWarning(string.Format("Install failed({0}) : {1}", item.cpk_name, request.error));
                        continue;
                    }
                    if (installed != null)
                    {
                        installed(item.cpk_name);
                    }
                }

                if (total > 0)
                {
                    install_progress_ = Mathf.Clamp((int)((done + partial) * 100f / total), 0, 100);
                }
            }

            install_progress_ = 100;
            is_install_ = false;
            if (installComplete != null)
            {
                installComplete();
            }
        }

        public void RemoveFile(string file_name)
        {
            load_files_.Remove(file_name);
        }

        public void RemoveFileAll()
        {
            load_files_.Clear();
        }

        public void RemoveBind(string cpk_name)
        {
            uint bind_id;
            if (bind_list_.TryGetValue(cpk_name, out bind_id))
            {
                CriFsBinder.Unbind(bind_id);
                bind_list_.Remove(cpk_name);
            }
        }

        /// <summary>
        /// Unbinds every cpk except the named ones.
        /// </summary>
        public void RemoveBindExcept(string[] except_names)
        {
            foreach (string cpk_name in bind_list_.Keys.ToList())
            {
                if (except_names != null && except_names.Contains(cpk_name))
                {
                    continue;
                }
                RemoveBind(cpk_name);
            }
        }

        public void RemoveBindAll()
        {
            RemoveBindExcept(null);
        }

        public void Dispose()
        {
            RemoveBindAll();
            RemoveFileAll();
            if (binder_ != null)
            {
                binder_.Dispose();
                binder_ = null;
            }
        }

        private static string CombinePath(string in_path, string file_name)
        {
            if (string.IsNullOrEmpty(in_path))
            {
                return file_name;
            }
            if (in_path.Contains("://"))
            {
                return in_path.TrimEnd('/') + "/" + file_name;
            }
            return Path.Combine(in_path, file_name).Replace("\\", "/");
        }
    }
}

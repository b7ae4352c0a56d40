/*
 * Runs queued download tasks one at a time from a single hidden MonoBehaviour that survives scene
 * loads. Callers reach it through the static queue property and add DownloadTask items. Update
 * notices a non-empty queue and starts the Download coroutine, which drains the queue. For each
 * task it waits on the downloader's own coroutine, passes the downloader's resource_list to the
 * optional update_list action, and then dequeues and disposes it.
 */
using static CRI.BindModule;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
  /// <summary>
  /// 擬似マルチスレッドマネージャクラス。
  /// </summary>
  public class DownloadManager : MonoBehaviour
  {
    /// <summary>
    /// 自分自身の参照。　これを使って、ゲーム中のどこからでも
    /// 作業イベントをマネージャに登録することが出来る。
    /// </summary>
    static private DownloadManager _instance;

    /// <summary>
    /// 作業を順番に呼びだして実行するための待ち行列。
    /// </summary>
    private Queue<DownloadTask> _queue;

    /// <summary>
    /// 複数の作業が一斉に動くことを抑制するフラグ
    /// </summary>
    private bool _alrader_downloads = false;

    /// <summary>
    /// 自分自身と、作業用Queueを初期化を行う。
    /// </summary>
    void Awake()
    {
      // The static queue and isDownload properties read this reference, so they only work after
      // this Awake has run.
      _instance = this;
      DontDestroyOnLoad(this);
      gameObject.hideFlags = HideFlags.HideInHierarchy;
      _queue = new Queue<DownloadTask>();
    }
    static DownloadManager()
    {
    }

    /// <summary>
    /// ここに追加をしていないと、UIを触る作業が実行できない。
    /// </summary>
    ///
    void Update()
    {
      if (_queue.Count > 0)
      {
        // The flag stays true until the queue is empty, so Update never starts a second Download
        // coroutine alongside a running one.
        if (!_alrader_downloads)
        {
          StartCoroutine(Download());
        }
      }
    }

    /// <summary>
    /// Queueに入った作業を順番に実行する。
    /// </summary>
    /// <returns></returns>
    private IEnumerator Download()
    {
      Debug.Log("AAAAAAAAAAAAAAAAAAAAAAAAAA");
      _alrader_downloads = true;
      while (_queue.Count > 0)
      {
        // Peek keeps the task at the head while it runs, so isDownload stays true and the same
        // task's update_list can still be read afterwards.
        yield return StartCoroutine(_queue.Peek().downloader.Download(this, _queue.Peek().callback));
        if (_queue.Peek().update_list != null)
        {
          _queue.Peek().update_list(_queue.Peek().downloader.resource_list);
        }
        _queue.Dequeue().downloader.Dispose();//Dispose()で内包する一時ファイルをクリアする
      }
      _alrader_downloads = false;
    }

    /// <summary>
    /// Queueへのアクセサ
    /// </summary>
    /// <returns></returns>
    public static Queue<DownloadTask> queue
    {
      get { return _instance._queue; }
    }

    /// <summary>
    /// download作業中かを返却する
    /// </summary>
    public static bool isDownload
    {
      // The task in progress still counts here, because it is dequeued only after it finishes.
      get { return _instance._queue.Count > 0; }
    }

    void OnDestroy()
    {
    }
  }

  public class DownloadTask
  {
    public Downloader downloader
    {
      get;
      private set;
    }

    public InstallComplete callback
    {
      get;
      private set;
    }

    public Action<Dictionary<string, ResourceManager.ResourceCode>> update_list
    {
      get;
      private set;
    }

    public DownloadTask(Downloader loader, InstallComplete installComp)
    {
      this.Init(loader, installComp, null);
    }

    public DownloadTask(Downloader loader, InstallComplete installComp, Action<Dictionary<string, ResourceManager.ResourceCode>> action)
    {
      this.Init(loader, installComp, action);
    }

    public void Init(Downloader loader, InstallComplete installComp, Action<Dictionary<string, ResourceManager.ResourceCode>> action)
    {
      downloader = loader;
      callback = installComp;
      // A null action leaves update_list unset, and Download checks for that before calling it.
      if (action != null)
      {
        update_list = action;
      }
    }
  }
}//Academy

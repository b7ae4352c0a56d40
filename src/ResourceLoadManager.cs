/*
 * Runs queued coroutine loads through up to five Loader children, created in Awake when none are
 * serialized. Tasks are queued with AddTask, then LoadStart fills the slots; each finishing loader
 * reports its slot index, and UpdateLoadParam hands that slot the next queued task. Once nothing
 * is queued and no loader reports is_loading, the completion action from LoadStart runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class ResourceLoadManager : MonoBehaviour
{
    //loadマネージャは同時に５つまで実行することができる
    private const int EXEC_MAX = 5;
    //実際に読み込みを行うインスタンス
    [SerializeField]
    List<Loader> exec_list_ = new List<Loader>();

    //読み込み待ちしている自GameObjectの待ち行列
    Queue<LoadParam> wait_queue_ = new Queue<LoadParam>();

    /// <summary>
    /// Replaced by LoadStart; a null value is allowed by the check in UpdateLoadParam.
    /// </summary>
    Action complete_ = new Action( ()=> { });

    /// <summary>
    /// 読み込み追加（コルーチンを渡して追加する場合）
    /// </summary>
    /// <param name="in_load_param"></param>
    public void AddTask(LoadParam in_load_param)
    {
        //GameObjectの読み込み処理を待ち行列に入れる
        wait_queue_.Enqueue(in_load_param);
    }

    /// <summary>
    /// 読み込み追加（IEnumerator、終了時処理を渡して追加する場合）
    /// </summary>
    /// <param name="in_ienumerator"></param>
    /// <param name="in_complete"></param>
    public void AddTask(IEnumerator in_ienumerator, Action in_complete = null)
    {
        //GameObjectの読み込み処理を待ち行列に入れる
        wait_queue_.Enqueue( new LoadParam(in_ienumerator, in_complete) );
    }

    /// <summary>
    /// 実行
    /// 終了処理と合わせて渡してもらいます
    /// </summary>
    public void LoadStart( Action in_complte )
    {
        complete_ = in_complte;
        for (int i = 0; i < EXEC_MAX; i++)
        {
            // An empty queue starts no loader, so the completion is not invoked from here.
            if (wait_queue_.Count <= i)
            {
                break;
            }
            //空いているloader
            Loader _loader = exec_list_[i];

            //キューからロードの情報を更新
            _loader.UpdateLoader(wait_queue_.Dequeue());

            //runを実行
            _loader.Exec(i, (index) => UpdateLoadParam(index));
        }
    }

    //ダイレクトロード
    void UpdateLoadParam( int in_index )
    {
        if (wait_queue_.Count > 0)
        {
            // The finished slot is reused by its index.
            Loader _loader = exec_list_[in_index];

            _loader.UpdateLoader(wait_queue_.Dequeue());

            _loader.Exec(in_index, (index) => UpdateLoadParam(index));
        }

        //5つのうちいずれかがまだロード中の場合return
        foreach (Loader loader in exec_list_)
        {
            // The completion runs only from a callback in which no loader is still loading.
            if (loader.is_loading)
            {
                return;
            }
        }
        //終了処理があればセットしてあるその終了処理を実行
        if (complete_ != null)
        {
            complete_();
        }
    }

    void CreateLoader()
    {
        // Loaders assigned in the Inspector are kept; otherwise five named Loader00 to Loader04
        // are parented here.
        if (exec_list_ .Count <= 0)
        {
            for (int i = 0; i < EXEC_MAX; i++)
            {
                Loader loader = new GameObject("Loader" + i.ToString("D2")).AddComponent<Loader>();

                Transform loader_transform = loader.transform;
                loader_transform.parent = transform;
                loader_transform.localScale = Vector3.one;
                loader_transform.localPosition = Vector3.zero;

                exec_list_.Add(loader);
            }
        }
    }

    void Awake()
    {
        CreateLoader();
    }
}

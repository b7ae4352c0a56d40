using System.Collections;
using UnityEngine;

/// <summary>
/// エピソードのロード
/// </summary>
public class Loader : MonoBehaviour
{
    /// <summary>ロード処理パラメータ</summary>
    private LoadParam load_param_ = null;

    /// <summary>
    /// ロード中か
    /// </summary>
    public bool is_loading { get { return load_param_ != null; } }

    /// <summary>
    /// Loader 更新
	/// </summary>
    /// <param name="in_load_param">ロードパラメータ</param>
    public void UpdateLoader( LoadParam in_load_param )
    {
        this.load_param_ = in_load_param;
    }

    /// <summary>
	/// Loader 実行
	/// </summary>
    /// <param name="in_index">インデックス番号</param>
    /// <param name="in_complete">終了通知関数</param>
    public void Exec( int in_index, System.Action<int> in_complete )
    {
        // Runs on the GameSystem instance, so the job keeps going even if this Loader's object is
        // disabled; UpdateLoader must have been called first or load_param_ is null here.
        Academy.GameSystem.instance.StartCoroutine( this._Exec( in_index, in_complete ) );
    }

    /// <summary>
	/// Loader 実行
	/// </summary>
    /// <param name="in_index">インデックス番号</param>
    /// <param name="in_complete">終了通知関数</param>
    private IEnumerator _Exec( int in_index, System.Action<int> in_complete )
    {
        yield return Academy.GameSystem.instance.StartCoroutine( load_param_.enumerator );

        if ( load_param_.complete != null ) load_param_.complete();

        // Clearing the parameter flips is_loading to false before the caller is notified, so
        // in_complete may queue the next job.
        load_param_ = null;

        in_complete( in_index );
    }
}

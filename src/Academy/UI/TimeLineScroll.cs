/*
 * Runs a horizontal news ticker built from pooled NGUI labels. text_data_ holds the messages and
 * their priorities, and Sort shuffles them by priority each round. Update keeps two labels alive:
 * the front label tweens in from the spawn point to stop_pos_, holds there for stop_time_ seconds,
 * then scrolls left at scroll_speed_. Once it passes the off-screen threshold and one more second
 * has gone by, it goes back to the pool and the next message is spawned. Tapping the child sprite
 * starts Skip, which pushes the front label out quickly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Academy;
using Academy.UI;

namespace Academy.UI
{
/// <summary>
/// タイムラインのスクロールの処理.
/// </summary>
public class TimeLineScroll : MonoBehaviour
{
    // System画面か.
    [SerializeField]
    private bool system_time_line_ = false;
    // スクロールのスピード.
    [SerializeField]
    private float scroll_speed_ = 1.0f;
    // スクロールテキストのデータ.
    [SerializeField]
    private List<TimeLineScrollText> text_data_ = new List<TimeLineScrollText>();
    // 停止する初期値.
    [SerializeField]
    private float default_stop_time_ = 3.0f;

	// 停止位置の初期値.
	[SerializeField] 
	private float default_stop_pos_ = -315.0f;
	
	// Sort を行うか.
	[SerializeField]
	private bool sort_enable_ = true;

    // テキストのオブジェクト.
    [SerializeField]
    private GameObject text_obj_;
    // テキストの親.
    [SerializeField]
    private Transform text_parent_;

    // テキストのリスト.
    private List<UILabel> text_list_ = new List<UILabel>();
    // 停止位置.
    private float stop_pos_ = 0;
    // 停止時間.
    private float stop_time_ = 0;

    // 削除カウント.
    private float remove_time_ = 0;

    // 補間.
    private bool tween_active_ = false;
    /// <summary>
    /// Applied to every new label in SpawnText; it holds the enum's zero value until SetOverflow is
    /// called.
    /// </summary>
    private UILabel.Overflow overflow_;

    // 文字色.
    private string color_ = "[ffffff]";
    /// <summary>
    /// NGUI color tags wrapped around each message; color_end_ closes whatever opening tag color_
    /// holds.
    /// </summary>
    private string color_end_ = "[-]";

    // テキストの位置.
    int text_index_ = 0;

    /// <summary>
    /// 文字色を設定.
    /// </summary>
    /// <param name="str"></param>
    public void SetCollar(string str)
    {
        // Expects a full opening tag such as "[ff0000]"; only labels spawned afterwards use it.
        color_ = str;
    }

    /// <summary>
    /// 文字列をセット.
    /// </summary>
    /// <param name="text_data"></param>
    public void SetTextList(List<string> text_data)
    {
        var text_list = new List<TimeLineScrollText>();
        for ( int i=0;i<text_data.Count;++i )
        {
            // Plain strings become entries with the default priority of 5.
            text_list.Add( new TimeLineScrollText( text_data[i] ) );
        }
        SetTextList( text_list );

    }
    public void SetTextList( List<TimeLineScrollText> text_data )
    {
        // Clearing last_message_ lets Sort shuffle even a two-entry list again.
        last_message_ = null;

        // text_index_ restarts, so the next label takes the first entry of the newly sorted order.
        text_index_ = 0;
        text_data_ = text_data;

        Sort();

    }

    /// <summary>
    /// 文字列を追加.
    /// </summary>
    /// <param name="text_data"></param>
    public void AddTextList( List<string> text_data )
    {
        if (text_data == null || text_data.Count == 0) return;
        var text_list = new List<TimeLineScrollText>();
        for (int i = 0; i < text_data.Count; ++i)
        {
            // Strings added here get priority 2, below the default of 5, so sorting places them
            // after default-priority entries.
            text_list.Add( new TimeLineScrollText( text_data[i] ,2) );
        }
        AddTextList( text_list );
    }

    public void AddTextList( List<TimeLineScrollText> text_data )
    {
        if ( text_data == null || text_data.Count == 0 ) return ;
        text_data_.AddRange( text_data );
        // text_index_ is not reset, so the next label comes from wherever the index falls in the
        // reshuffled order.
        Sort();
    }

    /// <summary>
    /// オーバーフローを設定.
    /// </summary>
    /// <param name="in_over_flow"></param>
    public void SetOverflow(UILabel.Overflow in_over_flow)
    {
        overflow_ = in_over_flow;
    }

    /// <summary>
    /// 全て初期化
    /// </summary>
    public void ResetAll()
    {
        last_message_ = null;

        text_data_.Clear();

        remove_time_ = 0;

        text_index_ = 0;
        stop_time_ = default_stop_time_;

        // リストに登録されているオブジェクトを画面外へ移動.
        foreach (UILabel text in text_list_)
        {
            Vector3 pos = Vector3.zero;
            pos.x = -text.width * 2 - 100;
            text.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// テキストの生成.
    /// </summary>
    private void SpawnTextList()
    {
        // Needs a non-empty text_data_; Update checks this first.
        SpawnText( color_ + text_data_[text_index_].message_ + color_end_ );
        ++text_index_;

        // After the last entry the list is reshuffled, so each round runs in a new order, and the
        // index restarts at 0.
        if( text_index_ >= text_data_.Count )
        {
            Sort();
            text_index_ = 0;
        }
    }

    /// <summary>
    /// テキストの生成.
    /// </summary>
    private void SpawnText(string text)
    {
        Transform add = null;
        if (system_time_line_)
        {
            // The pool depends on system_time_line_, and Despawn uses the same flag, so each label
            // goes back to the pool it came from.
            add = GameSystem.system_pool_manager.PoolObjectCreate(text_obj_.transform);
        }
        else
        {
            add = GameSystem.scene_controller.PoolObjectCreate(text_obj_.transform);
        }

        // アロケートを設定.
        add.parent = text_parent_;
        add.localScale = Vector3.one;
        add.localPosition = Vector3.zero;
        var label  = add.GetComponent<UILabel>();
        
        // Line breaks are stripped because the label is limited to one line.
        text = text.Replace("\r\n", string.Empty);
        text = text.Replace("\r", string.Empty);
        text = text.Replace("\n", string.Empty);
        
        label.text = text;
        label.width = text.Length;
        // Width is estimated from the character count; for example, 20 characters at fontSize 24
        // gives 20 × 13 = 260.
        label.width = text.Length * (label.fontSize - 11);
        label.overflowMethod = overflow_;
        label.maxLineCount = 1;

        // リストに入れる.
        text_list_.Add(label);

        Vector3 pos = Vector3.zero;
        // The spawn point is x = (game width + 5) / 2; Update's tween moves the label from there
        // toward stop_pos_.
        pos.x += ( GameSystem.GetGameWidth() + 5 )/2 ;
        add.localPosition = pos;
    }

    /// <summary>
    /// デスポーン.
    /// </summary>
    /// <param name="obj"></param>
    void Despawn(Transform obj)
    {
        if( system_time_line_ )
        {
            GameSystem.system_pool_manager.PoolDespown(obj);
        }
        else
        {
            GameSystem.scene_controller.PoolDespown(obj);
        }

    }

    /// <summary>
    /// 更新.
    /// </summary>
    void Update()
    {
		// Nothing is spawned or moved while there is no data, including after ResetAll.
		if (text_data_.Count == 0) { 
			return;
		}

        if (text_list_.Count == 0)
        {
            SpawnTextList();
        }

        // Stops if the front entry is null or a destroyed Unity object.
        if (text_list_[0] == null)
        {
            return;
        }

        // 一番最初のオブジェクトの位置が画面外に来たら削除.
        var pos = text_list_[0].transform.localPosition;
        // With width 260 and stop_pos_ -315, the label counts as off screen at x ≤ -585. It must
        // stay there for 1 s of frames before it is despawned and the tween flag and hold time are
        // reset for the next label.
        if (pos.x <= -text_list_[0].width + stop_pos_ - 10)
        {
            remove_time_ += Time.deltaTime;
            if ( remove_time_ < 1.0f ) return ;
            remove_time_ = 0;

            tween_active_ = false;
            stop_time_ = default_stop_time_;
            Despawn(text_list_[0].transform);

            text_list_.Remove(text_list_[0]);
        }

        // リストの中身が少なくなったら生成.
        if (text_list_.Count <= 1)
        {
            stop_time_ = default_stop_time_;
            //停止時間再生のタイミングでSpawnしない、大量のダウンロード時にタイムラインが切れていたため
            //（ダウンロード時に時間が開き生成生成されできたため）
            SpawnTextList();
        }

        // テキストが停止位置にきたら、数秒止める.
        pos = text_list_[0].transform.localPosition;
        // The hold starts only once the label is left of stop_pos_, which the tween's target of
        // stop_pos_ - 2 ensures. stop_time_ then counts down across frames.
        if (pos.x < stop_pos_ && stop_time_ > 0.0f)
        {
            stop_time_ -= Time.deltaTime;
            return;
        }

        // 一番目のテキストが停止位置を過ぎていれば画面外へ動かし、そうでなければ停止位置まで補間する.
        if ( text_list_[0].transform.localPosition.x <= stop_pos_ )
        {
            MoveOutScreen( scroll_speed_);
        }
        else
        {
            // tween_active_ makes the tween start once per front label; it is cleared when that
            // label is removed.
            if (!tween_active_)
            {
                Hashtable args = new Hashtable();
                args.Add("x", stop_pos_ - 2);
                args.Add("time", 1.2f);
                args.Add("islocal", true);
                args.Add("easetype", iTween.EaseType.easeOutCubic);

                iTween.MoveTo(text_list_[0].gameObject, args);
                tween_active_ = true;
            }
        }
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    void Start()
    {
        stop_time_ = default_stop_time_;

		// Needs a UISprite somewhere under this object. A collider and a DecisionButton are added
		// to it so that a tap starts Skip.
		UISprite sprite = this.GetComponentInChildren<UISprite>();
		NGUITools.AddWidgetCollider (sprite.gameObject);
		DecisionButton dec_button = sprite.gameObject.AddComponent<DecisionButton>();

        dec_button.SetDelegate(
            (int p) =>
            {
                StartCoroutine(Skip());
                return;
            }
            );

        stop_pos_ = default_stop_pos_;

    }

    /// <summary>
    /// 画面外に移動させる処理.
    /// </summary>
    void MoveOutScreen(float speed)
    {
        Vector3 pos = text_list_[0].transform.localPosition;
        pos.x -= speed * Time.deltaTime;
        text_list_[0].transform.localPosition = pos;
    }

    /// <summary>
    /// Moves the front label at nine times scroll_speed_ each frame until it passes the off-screen
    /// threshold, then sets stop_time_ to 0. Update still waits its 1 s before removing the label,
    /// and each tap starts another coroutine.
    /// </summary>
    IEnumerator Skip()
    {
        // 残りのテキストが無かったら次へ.
        if (text_list_.Count <= 0)
        {
            yield break;
        }

        // 高速移動して、画面外に出たら停止時間を0にしてスキップ.
        while (true)
        {
            if ( text_list_[0].transform.localPosition.x <= -text_list_[0].width + stop_pos_ -10  )
            {
                stop_time_ = 0.0f;
                yield break;
            }

            MoveOutScreen(scroll_speed_ * 9);

            yield return 0;
        }
    }

    /// <summary>
    /// Last message of the previous sorted round, used so the same message does not appear twice in
    /// a row across rounds.
    /// </summary>
    string last_message_ = null;
    void Sort()
    {
        if ( !sort_enable_ ) return;
        if( text_data_.Count <= 1 ) return ;
        // With exactly two entries, the order is decided only while last_message_ is empty; later
        // rounds keep that order.
        if (text_data_.Count > 2 || string.IsNullOrEmpty(last_message_))
        {
            // Guid keys shuffle the list, then the sort puts higher priority_ first, so entries of
            // equal priority come out in random order.
            text_data_ = text_data_.OrderBy( _ => System.Guid.NewGuid() ).ToList();
            text_data_.Sort((a, b) => b.priority_ - a.priority_);

            // If the previous round ended with A and the new order is A, C, B, swapping the first
            // two gives C, A, B.
            if (last_message_ == text_data_[0].message_)
            {
                var temporary = text_data_[1];
                text_data_[1] = text_data_[0];
                text_data_[0] = temporary;
            }
            last_message_ = text_data_[text_data_.Count - 1].message_;
        }
    }
	
	/// <summary>
	/// Runs in the editor when inspector values change, keeping stop_pos_ in step with
	/// default_stop_pos_.
	/// </summary>
	void OnValidate()
	{
		stop_pos_ = default_stop_pos_;
	}
}
}

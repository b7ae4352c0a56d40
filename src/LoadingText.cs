/*
 * Animates a label as a base word followed by zero to three dots, changing every now_loading_time_
 * seconds while the component is enabled.
 */
using System.Text;
using System.Collections;
using UnityEngine;

/// <summary>
/// ロード中テキスト制御
/// </summary>
public class LoadingText : MonoBehaviour {

	#region define
	/// <summary>
	/// ロード中種類
	/// </summary>
	public enum LoadingTextType {
		Loading,		// Loading
		Connecting,		// Connecting
	}
	const string const_label_progress_	= ".";
	/// <summary>
	/// The dot count cycles 0 to 3: Loading, Loading., Loading.., Loading..., then back to no dots.
	/// </summary>
	const int	 const_label_progress_max_ = 4;
	#endregion

	#region member
	/// <summary>ロード中ラベル</summary>
	[SerializeField]
	private UILabel					now_loading_label_		= null;
	/// <summary>ロード中プログレス</summary>
	private IEnumerator				progress_				= null;
	/// <summary>ロード中メッセージ間隔</summary>
	[SerializeField]
	private float					now_loading_time_		= 0.5f;
	/// <summary>ロード中メッセージベース</summary>
	private readonly string[] const_label_base_				= { "[FFFFFFFF]Loading", "[94E7E6FF]Connecting" };
	/// <summary>ロード中テキストタイプ</summary>
	private LoadingTextType	loading_text_type;
	#endregion

	#region quit interface
	/// <summary>
	/// タイプ指定
	/// </summary>
	public void SetTextType( LoadingTextType type ) {
		loading_text_type = type;
	}
	
	/// <summary>
	/// プログレス文字設定
	/// </summary>
	/// <param name="num">文字数</param>
	private void SetTextProgress( int num) {
		string str = string.Empty;
		// The enum value indexes const_label_base_, so the enum order must match the array.
		str += const_label_base_[(int)loading_text_type];
		// Insert with a count repeats the dot num times.
		str += new StringBuilder().Insert( 0, const_label_progress_, num).ToString();
		
		now_loading_label_.text = str;
	}
	#endregion

	#region private quit
	/// <summary>
	/// ロード中プログレス
	/// </summary>
	private IEnumerator LabelProgress() {
		
		for (int i = 0; true; i = (i + 1) % const_label_progress_max_) {
			SetTextProgress( i );
			yield return new WaitForSeconds( now_loading_time_ );
		}
	}
	#endregion

	#region MonoBehaviour
	private void OnEnable() {
		// Restarting on each enable begins again at zero dots and keeps only one coroutine
		// running.
		if( this.progress_ != null ) base.StopCoroutine( progress_ );
		progress_ = LabelProgress();
		base.StartCoroutine( progress_ );
	}
	private void OnDisable() {
		// Disabling only the component does not stop its coroutines in Unity, so the dots are
		// stopped here explicitly.
		if( this.progress_ != null )
		{
			base.StopCoroutine( progress_ );
			this.progress_ = null;
		}
	}
	private void OnDestroy() {
		if( this.progress_ != null )
		{
			base.StopCoroutine( progress_ );
			this.progress_ = null;
		}
		this.now_loading_label_ = null;
	}
	#endregion
}

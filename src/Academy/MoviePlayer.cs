using System;
using UnityEngine;
using CRI;

namespace Academy
{
    /// <summary>
	/// ムービープレイヤー
	/// </summary>
	public class MoviePlayer : MonoBehaviour {

		#region member
		/// <summary>ムービー再生用パネル</summary>
		[SerializeField]
		private UIPanel				panel_				= null;
		/// <summary>ムービープレイヤー</summary>
		[SerializeField]
		private ManaMoviePlayer		player_				= null;

		/// <summary>ループイントロ開始位置</summary>
		private int			loop_intro_		= 0;
		/// <summary>ループスタート位置</summary>
		private int			loop_start_		= 0;
		/// <summary>ループ終了位置</summary>
		private int			loop_end_		= 0;
		/// <summary>ループモードフラグ</summary>
		private int			loop_mode_		= 0;
		/// <summary>ループ状態</summary>
		private int     	loop_state_     = 0;
		/// <summary>ループ内部処理遷移フラグ</summary>
		private int			loop_step_		= 0;

		#endregion
		#region quit interface
		/// <summary> Status 状態取得 </summary>
		public CriManaPlayer.Status status {
			get{ return player_.status; }
		}

		/// <summary> Frameinfo 取得</summary>
		public CriManaPlayer.FrameInfo frameinfo {
			get{
				return player_.player.frameInfo;
			}
		}

		/// <summary> Movieinfo 取得</summary>
		public CriManaPlayer.MovieInfo movieinfo {
			get{
				return player_.player.movieInfo;
			}
		}

		/// <summary> ポーズ中取得 </summary>
		public bool isPause {
			get {
				return this.player_.isPause;
			}
		}

		/// <summary>
		/// パネル階層を指定
		/// </summary>
		/// <param name="depth">階層</param>
		public void SetPanelDepth( int depth )
		{
			panel_.depth = depth;
		}

		/// <summary>
		/// パネル2D階層を指定
		/// </summary>
		/// <param name="depth">階層</param>
		public void SetPanelSortOrder( int sortorder )
		{
			panel_.sortingOrder = sortorder;
		}

		/// <summary>
		/// パネル非表示
		/// </summary>
		public void Hide( bool hide )
		{
			panel_.enabled = !hide;
		}

		/// <summary>
		/// パネルの開始のRenderQueueを取得
		/// </summary>
		/// <returns></returns>
		public int GetStartingRenderQueue()
		{
			return panel_.startingRenderQueue;
		}

		/// <summary>
		/// パネルのAlphaを変更
		/// </summary>
		/// <param name="alpha"></param>
		public void SetPanelAlpha(float alpha)
		{
			panel_.alpha = alpha;
		}
		#endregion		
		#region public

		/// <summary>
		/// プレイヤー設定
		/// </summary>
		/// <param name="player">プレイヤー</param>
		public void SetPlayer( ManaMoviePlayer player )
		{
			this.player_ = player;
		}		

		/// <summary>
		/// ファイル設定
		/// </summary>
		/// <param name="binder">バインダー</param>
		/// <param name="file_path">ファイルパス</param>
		/// <param name="mode">モード</param>
		public bool SetFile( CriFsBinder binder, string file_path, CriManaPlayer.SetMode mode = CriManaPlayer.SetMode.SetFile, Func<bool, bool, Shader> shaderDispatchFunction = null ) 
		{
			// Loading a new file cancels any loop state machine from SetLoop.
			this.loop_mode_ = 0;
			return player_.SetFile( binder, file_path, mode, shaderDispatchFunction );
		}

		/// <summary>
		/// 再生準備開始
		/// </summary>
		public void Prepare()
		{
			player_.Prepare();
		}

		/// <summary>
		/// 再生準備開始
		/// </summary>
		/// <param name="loop">ループ状態</param>
		public void Prepare( bool loop )
		{
			player_.Prepare( loop );
		}

		/// <summary>
		/// 再生準備開始登録
		/// </summary>
		public void SetPrepare()
		{
			player_.SetPrepare();
		}

		/// <summary>
		/// ループ再生状態のセット
		/// </summary>
		public void SetLoop( bool loop )
		{
			player_.SetLoop( loop );
		}


		/// <summary>
		/// ループ再生設定
		/// </summary>
		/// <param name="loop">ループ状態</param>
		public void SetLoop( bool loop, int intro, int start, int end )
		{
			loop_intro_		= intro;
			loop_start_		= start;
			loop_end_		= end;
			loop_state_		= 0;
			// Mode 0 leaves the state machine idle, 1 repeats the loop section, 2 plays once.
			loop_mode_		= loop ? 1 : 2;// 1:ループ　2:ワンショット
			loop_step_		= 0;
		}	

		/// <summary>
		/// ループ処理
		/// </summary>
		private void updateLoop() {
			
			if( loop_mode_ == 0 ) return;

			switch( loop_step_ ) {
			case 0:	loop_init();			break;
			case 1:	loop_play_intro();		break;
			case 2:	loop_play_endCheck();	break;
			case 3:	loop_restart();			break;
			case 4:	loop_restart_wait();	break;
			}
		}

		/// <summary>
		/// ループ初期化処理
		/// </summary>
		private void loop_init() {
			
			// 動画を止める
			player_.Stop();

			// イントロ再生処理へ
			loop_step_ = 1;
		}

		/// <summary>
		/// ループイントロ再生
		/// </summary>
		private void loop_play_intro() {
			
			// Seeks and plays only once the player has stopped, so each call waits frame by frame
			// for that state.
			if( status == CriManaPlayer.Status.Stop ) {		// IDLE状態になるまで待つ

				player_.SetLoop( true );		// ループ再生にON
				player_.SetSeek( loop_intro_ );	// ループ開始フレームにSeek
				player_.Play();					// 動画再生開始

				loop_step_ = 2;
			}
		}

		/// <summary>
		/// ループ終了位置チェック
		/// </summary>
		private void loop_play_endCheck() {
			
			if( status == CriManaPlayer.Status.Playing ||
				status == CriManaPlayer.Status.PlayEnd) {	// 再生中状態

				CriManaPlayer.FrameInfo info = frameinfo;
				// Once past the loop end frame, the movie is stopped and loop_state_ marks one
				// full pass, which isOneShotEnd reports.
				if( loop_end_ < info.frame_no ) {				// ループ終了位置になったら
					player_.Stop();								// 動画を止める
					// Even mode 2 goes on to restart the loop, so a one-shot caller is expected to
					// watch isOneShotEnd.
					loop_state_ = 1;							// All finishedフラグ ON
					loop_step_ = 3;								// ループ開始位置に戻す処理へ
				}
			}
		}

		/// <summary>
		/// ループ用スタートフレーム数までシークさせる
		/// </summary>
		private void loop_restart() {
			
			if( status == CriManaPlayer.Status.Stop ) {		// IDLE状態になるまで待つ

				player_.SetLoop( true );				// ループ再生にON
				player_.SetSeek( loop_start_ );			// ループ開始フレームにSeek
				player_.Play();							// 動画再生開始
				
				loop_step_ = 4;
			}
		}

		/// <summary>
		/// ループ用スタートフレーム数まで戻ったかチェックする
		/// </summary>
		private void loop_restart_wait() {
			
			if( status == CriManaPlayer.Status.Playing ) {	// 再生中状態

				CriManaPlayer.FrameInfo info = frameinfo;
				// Frames within 5 of the loop start count as arrived, because the reported frame
				// after a seek may not match exactly.
				if( info.frame_no <= (loop_start_ + 5) ) {		// ループ開始位置になったら
					loop_step_ = 2;								// 停止位置へ向かう処理
				}
			}
		}

		/// <summary>
		/// ワンショット再生が終了したか
		/// </summary>
		public bool isOneShotEnd() {
			
			bool ret = (loop_state_ == 1) ? true : false;

			// A movie that reaches PlayEnd on its own also counts as finished.
			if( status == CriManaPlayer.Status.PlayEnd ) {
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// ループ処理の更新
		/// </summary>
		public void Update() {
			
			updateLoop();
		}

		/// <summary>
		/// シーク
		/// </summary>
		/// <param name="pos">シークポジション</param>
		public void SetSeek( int pos )
		{
			player_.SetSeek( pos );
		}

		/// <summary>
		/// 再生
		/// </summary>
		public void Play()
		{
			player_.Play();
		}

		/// <summary>
		/// 停止
		/// </summary>
		public void Stop()
		{
			player_.Stop();
		}

		/// <summary>
		/// 再生速度設定
		/// </summary>
		/// <param name="speed">再生速度</param>
		public void SetSpeed(float speed = 1.0f)
		{
			player_.SetSpeed( speed );
		}

		/// <summary>
		/// スクリーン深度設定
		/// </summary>
		/// <param name="depth">深度</param>
		public void SetScreenDepth(int depth)
		{
			player_.SetScreenDepth( depth );
		}

		/// <summary>
		/// リバース描画
		/// </summary>
		public void SetReverse( bool height, bool width )
		{
			player_.SetReverse( height, width );
		}
		
		/// <summary>
		/// スクリーンサイズ設定
		/// </summary>
		public void SetScreenSize( int height, int width )
		{
			player_.SetScreenSize( height, width );
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Refresh( )
		{
			if (this.panel_ != null) panel_.Refresh();
		}

		/// <summary>
		/// パネルの有効をセットする
		/// </summary>
		/// <param name="_enable"></param>
		public void PanelEnable( bool _enable )
		{
			if (this.panel_ != null) panel_.enabled = _enable;
		}
		
		#endregion	//public

		#region MonoBehaviour

		/// <summary>
		/// 破棄
		/// </summary>
		private void OnDestroy()
		{
			panel_	= null;
			player_	= null;
		}
		#endregion
	}
}

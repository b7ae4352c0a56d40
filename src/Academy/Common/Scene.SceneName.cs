namespace Academy.Common {
	/// <summary>
	/// AppManager用,専用シーン番号
	/// </summary>
	public enum SceneName {
		/// <summary>
		/// Values follow declaration order, so inserting a scene mid-list renumbers every later
		/// one.
		/// </summary>
		Boot,                  //起動時非表示、ライブラリ等の初期化 
		CleanSpace,            //イベント通信帰り シーン切り替え補助シーン、真っ黒
		Loading,               //ローディングシーン
		Title,			       //タイトル、ゲームスタート、コンティニュー
		MyRoom,                //マイルーム
		ClassRoom,             //教室、授業シーン、メイン
		Gacha,			       //ガチャ
		Shop,				   //ショップ
		Other,				   //コンテンツ自由
		Prophecy,              //予言SE再生シーン
		AnswerOn,              //学習シーン
		ProphecyList,		   //ミニ予言メニューシーン
		ArcanaBattle,	       //アルカナバトルシーン 
		BookShelf,             //本棚シーン
		Story,				   //ストーリー
		CharacterMakeing,	   //キャラクタークリエイト
		MyRecord,              //成績、アルバム、ステータスなどなど
		Introduce,				//自己紹介
		Friend,					//友達
		SpecialEvent,			//スペシャルイベント予言、ストーリーの強制再生
		Profile,				//パスワード画面
		BattleMemberSelect,		//自クラスメンバーセレクト
		GrimoireMemberSelect,	//グリモメンバーセレクト
		BattleSelect,			//おま遠
		/// <summary>
		/// MaxSize equals the count of scenes above it; add new scenes before it.
		/// </summary>
		MaxSize,				//最大シーン数、未対応シーンは０を戻す
	}
}

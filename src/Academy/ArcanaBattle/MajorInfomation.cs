/*
 * Shows queued player names one at a time in two rotating banners: multiple attackers and players
 * who joined. Names are queued through the SetAttackPlayer and SetJoiningPlayer overloads, and the
 * parameterless ones take them from the battle environment and empty it. Each frame, Update checks
 * that no banner is visible and the battle flag is on, then takes the next attacker, or a joining
 * player if no attackers are queued. A banner turns into view and back out with iTween, and
 * InfomationEnd hides both banners so the next name can show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 戦闘参戦状況表示
	/// </summary>
	[AddComponentMenu("ArcanaBattle/MajorInfomation")]
	[RequireComponent(typeof(UIPanel))]
	public class MajorInfomation : BattleObjectBase
	{
		[System.Serializable]
		private class Infomation
		{
			public GameObject	main_obj;		// メインのオブジェクト
			public GameObject	rotate_obj;		// 回転させるオブジェクト
			public UISprite		before_sprite;	// 前段のスプライト
			public UISprite		after_sprite;	// 後段のスプライト
			public UILabel		player_name;	// プレイヤー名
		}

		[SerializeField] private Infomation	attack_info_;	// 多重攻撃
		[SerializeField] private Infomation	joining_info_;	// 参戦

		private	bool						isBattle_;
		private List<string>				attack_stock_	= new List<string>(); // 順番に表示させるのに一時的に格納しておく場所
		private List<string>				joining_stock_	= new List<string>();
		private const	int					font_size_ 		= 28;

		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);
			
			// Hidden at y 445; with a reversed environment the vector is negated to y -445.
			Vector3	hide_pos = new Vector3(0f, 445f, 0f);
			if (AppGameData.temporary.arcana_battle_container.battle_environment.reverse == true)
			{
				hide_pos *= -1;
			}

			attack_info_.rotate_obj.transform.localPosition		= hide_pos;
			joining_info_.rotate_obj.transform.localPosition	= hide_pos;

			setIsBattle( true );
		}
		
		public void setIsBattle( bool flag )
		{
			isBattle_ = flag;
			// Passing false hides the object and both banners, but queued names are kept.
			gameObject.SetActive( flag );
			if (flag == false) {
				attack_info_.main_obj.SetActive( false );
				joining_info_.main_obj.SetActive( false );
			}
		}

		/// <summary>
		/// 複数攻撃プレイヤー一人をストックに格納する
		/// </summary>
		public void SetAttackPlayer()
		{
			// Skips a null or empty name, and clears classmate_name after queuing so the same name
			// is not added again on the next call.
			string	name = AppGameData.temporary.arcana_battle_container.battle_environment.classmate_name;
			if(string.IsNullOrEmpty(name) == true)
			{
				return;
			}
			attack_stock_.Add(name);
			AppGameData.temporary.arcana_battle_container.battle_environment.classmate_name	= string.Empty;
		}
		
		/// <summary>
		/// 複数攻撃プレイヤーをストックに格納する
		/// </summary>
		/// <param name="names">名前</param>
		public void SetAttackPlayer(List<string> names)
		{
			// Names are appended in order and shown one per banner cycle.
			attack_stock_.AddRange(names);
		}
		
		/// <summary>
		/// 参加プレイヤー一人をストックに格納する
		/// </summary>
		/// <param name="name">名前</param>
		public void SetJoiningPlayer(string name)
		{
			joining_stock_.Add(name);
		}
		
		/// <summary>
		/// 参加プレイヤーをストックに格納する
		/// </summary>
		public void SetJoiningPlayer()
		{
            // Moves new_members into the queue and empties the source so repeat calls add nothing
            // twice.
            joining_stock_.AddRange(AppGameData.temporary.arcana_battle_container.battle_environment.new_members);
            AppGameData.temporary.arcana_battle_container.battle_environment.new_members.Clear();
		}
		
		/// <summary>
		/// 複数攻撃プレイヤー情報を表示させる
		/// </summary>
		private void AttackInfomation()
		{
			string	reply	= GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_50").text;
			attack_info_.main_obj.SetActive(true);
			// The banner starts turned 90 degrees about x, so the tween can turn it toward 0.
			attack_info_.rotate_obj.transform.rotation	= new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
			attack_info_.rotate_obj.transform.Rotate(90.0f, 0.0f, 0.0f);
			// The name is followed by the BATTLE_TEXT_50 text.
			attack_info_.player_name.text = attack_stock_[0] + reply;
			
			// Removing the head after it is shown makes the queue first-in, first-out.
			attack_stock_.RemoveAt(0);
			
			InfomationStart(attack_info_);
		}
		
		/// <summary>
		/// 参加プレイヤー情報を表示させる
		/// </summary>
		private void JoiningInfomation()
		{
			joining_info_.main_obj.SetActive(true);
			joining_info_.rotate_obj.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
			joining_info_.rotate_obj.transform.Rotate(90.0f, 0.0f, 0.0f);
			joining_info_.player_name.text = joining_stock_[0] + "が参戦しました！";
			joining_stock_.RemoveAt(0);
			
			InfomationStart(joining_info_);
		}
		
		/// <summary>
		/// アニメーション開始
		/// </summary>
		/// <param name="info"></param>
		private void InfomationStart(Infomation info)
		{
			// Two RotateTo calls on the same object: the first goes to 0 over 0.8 seconds with no
			// delay. The second goes back to 90 over 0.8 seconds after a 3 second delay and calls
			// InfomationEnd when it completes.
			Hashtable ht = new Hashtable();
			
			float angle = 0.0f;
			float time = 0.8f;
			ht.Add("islocal", true);
			
			ht.Add("x", angle);
			ht.Add("time", time);
			ht.Add("easetype", iTween.EaseType.easeOutQuart);
			iTween.RotateTo(info.rotate_obj, ht);
			
			angle = 90.0f;
			float delay = 3.0f;
			ht = new Hashtable();
            ht.Add("islocal", true);

            ht.Add("x", angle);
			ht.Add("delay", delay);
			ht.Add("time", time);
			ht.Add("easetype", iTween.EaseType.easeOutQuart);
			ht.Add("oncomplete", "InfomationEnd");
			ht.Add("oncompletetarget", gameObject);
			iTween.RotateTo(info.rotate_obj, ht);
		}
		
		private void InfomationEnd()
		{
			// Hiding both banners is what lets Update pick the next queued name.
			attack_info_.main_obj.SetActive(false);
			joining_info_.main_obj.SetActive(false);
		}

		void Update()
		{
			// iTween動かしている最中は何もしない
			if(joining_info_.main_obj.activeSelf == true ||
			   attack_info_.main_obj.activeSelf == true )
			{
				return;
			}
			if(isBattle_ == false)
			{
				return;
			}
			// Attack names take priority: joining names show only once the attack queue is empty.
			if(attack_stock_.Count > 0)
			{
				AttackInfomation();
			}
			else if(joining_stock_.Count > 0)
			{
				JoiningInfomation();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			attack_info_ = null;
			joining_info_ = null;
			attack_stock_.Clear();
			joining_stock_.Clear();
		}
	}
}

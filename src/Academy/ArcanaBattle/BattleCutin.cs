/*
 * Shows a battle cut-in: CreateCutin writes a name label and instantiates the player or enemy
 * effect prefab under this object. Hide then repositions the cut-in or deactivates it as the
 * battle's hide state changes.
 */
using UnityEngine;
using Academy.GameData;
using Academy.Common;

namespace Academy.ArcanaBattle
{
	public class BattleCutin : BattleObjectBase 
	{
		[SerializeField]
		private UILabel attacker_name_;							//!< カットインの攻撃名
		[SerializeField]
		private GameObject cutin_effect_player_prefab_;			//!< カットイン
		[SerializeField]
		private GameObject cutin_effect_enemy_prefab_;			//!< カットイン

		private GameObject eff;

		public BattleCutin() {}

		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);
		}

		public override void Hide(HideStates hide_status)
		{
			base.Hide(hide_status);
			switch(hide_status)
			{
			case HideStates.Display:
				// Reads hide_status_ after base.Hide has run; only when it reads Hide is the
				// cut-in moved to the world origin.
				if(hide_status_ == HideStates.Hide)
				{
					// カットインの位置は調整してまして…
					this.transform.position = Vector3.zero;
				}
				break;
			case HideStates.MoveHalfHide:
				// eff is set only by CreateCutin, so MoveHalfHide needs a cut-in to have been
				// created first.
				eff.gameObject.SetActive(false);
				this.transform.gameObject.SetActive(false);
			 break;
			}
		}

		// target == player → カットイン名はplayer名
		// target == enemy → カットイン名は追加アルカナ名
		public void CreateCutin(TargetType target)
		{
			GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_31");
			string trainer_name = string.Format(t.text, GameSystem.user.fix_data.name);

			//　追加アルカナの処理
			t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_32");
			string add_arcana_name = t.text;

			{// LSTエフェクトプレファブ
				// Both names are formatted before the switch. Any other target returns before the
				// label, sound or effect is touched.
				switch(target)
				{
				case TargetType.player: 
					attacker_name_.text = trainer_name;
					eff = Instantiate(cutin_effect_player_prefab_) as GameObject; 
					break;
				case TargetType.enemy: 
					attacker_name_.text = add_arcana_name;
					eff = Instantiate(cutin_effect_enemy_prefab_) as GameObject; 
					break;
				default: 
					return;
				}

				CRI.AtomAudioPlayer.Play("BATTLE_QUICK_ATTACK_CUTIN");
				eff.transform.parent = this.transform;
			
				eff.transform.localPosition = Vector3.zero;
			}
		}
		
		public override void DestroyStanby()
		{
			base.DestroyStanby();
			attacker_name_ = null;
			cutin_effect_player_prefab_ = null;		
			cutin_effect_enemy_prefab_ = null;		
		}
		
	}
	
}

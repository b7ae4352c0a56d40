/*
 * Shows a damage result that slides in and then waits for a tap. Call Preparation, then SetData,
 * then MoveStart. Preparation puts the damage object off-screen at x -900 and offsets the content
 * by half the game width. MoveStart darkens the background and tweens the object to x 0. When the
 * tween completes, MoveEnd turns on the battle's screen button, whose tap hides the panel and
 * invokes push_end.
 */
using UnityEngine;
using System.Collections;

namespace Academy.ArcanaBattle {
	[UnityEngine.RequireComponent(typeof(UIPanel))]
	[AddComponentMenu("ArcanaBattle/JackmanBattleResult")]
	public class JackmanBattleResult : BattleObjectBase
	{
		[System.Serializable]
		class MoveObject
		{
			public GameObject					main_obj;
			public Academy.Common.SpriteNumber	number;

			public void destroy()
			{
				main_obj	= null;
				number		= null;
			}
		}

		[SerializeField] Transform	content_;
		
		[SerializeField] MoveObject	damage_obj_;

		public PushDelegate	push_end{ get; set; }

		private int			damage_;

		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);
			
			Vector3	start_pos = new Vector3(-900.0f, 0.0f, 0.0f);
			damage_obj_.main_obj.transform.localPosition	= start_pos;
			
			// Rounds odd halves up: a width of 1135 gives 567, then 568, so content sits at x
			// -568; 1136 gives 568 unchanged.
			int	width = GameSystem.GetGameWidth() / 2;
			width += ((width % 2) == 1) ? 1 : 0;
			content_.localPosition	= new Vector3((-width), 0.0f, 0.0f);
		}

		public void SetData(int damage)
		{
			damage_	= damage;
			damage_obj_.number.SetNum(damage_);
		}
		
		public void MoveStart()
		{
			float	delay = 0.0f;
			float	time  = 0.3f;
			
			// color
			GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 10, 10, 0.7f);
			
			// 移動
			SetTween(damage_obj_.main_obj, time, delay, true);
			delay += time;
		}
		
		// 図形の移動
		private void SetTween(GameObject obj, float to_time, float delay_time, bool is_finish = false)
		{
			// iTween calls onstart and oncomplete by method name on the given target, so
			// StartPlaySe and MoveEnd must keep their names.
			Hashtable	ht = new Hashtable();
			
			ht.Add("islocal", true);
			
			ht.Add("x", 0);
			ht.Add("delay", delay_time);
			ht.Add("time", to_time);
			ht.Add("onstart", "StartPlaySe");
			ht.Add("onstarttarget", gameObject);
			ht.Add("easetype", iTween.EaseType.easeOutQuart);
			if(is_finish == true)
			{
				ht.Add("oncomplete", "MoveEnd");
				ht.Add("oncompletetarget", gameObject);
			}
			
			iTween.MoveTo(obj, ht);
		}
		
		private void StartPlaySe()
		{
			CRI.AtomAudioPlayer.Play("ANSWER_ODDS_BAR", false);
		}
		
		private void MoveEnd()
		{
			// MoveEnd points the shared screen button at PushSkipButton and enables both the
			// button and its collider.
			if(battle_.screen_button != null)
			{
				battle_.screen_button.DelegateClear();
				battle_.screen_button.SetDelegate(PushSkipButton);
				battle_.screen_button.gameObject.SetActive(true);
				BoxCollider	collider = battle_.screen_button.gameObject.transform.GetComponent<BoxCollider>();
				if(collider)
				{
					collider.enabled = true;
				}
			}
		}
		
		private void PushSkipButton(int flag)
		{
			if(battle_.screen_button != null)
			{
				// Clears the delegate and turns the button and collider off again, so later taps
				// do not reach this panel.
				battle_.screen_button.DelegateClear();
				battle_.screen_button.gameObject.SetActive(false);
				BoxCollider	collider = battle_.screen_button.gameObject.transform.GetComponent<BoxCollider>();
				if(collider)
				{
					collider.enabled = false;
				}
			}
			
			Hide(HideStates.Hide);
			
			// push_end must be assigned before the player taps.
			push_end.Invoke();

		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if(damage_obj_ != null){	damage_obj_.destroy();		}
			damage_obj_	= null;
			content_	= null;
		}
	}
}

/*
 * Shows the balloon with a 0.2 second iTween scale animation: it grows in from zero when active is
 * true and shrinks to zero when active is false.
 */
using UnityEngine;
using System.Collections;

namespace Academy.Answer
{
    /// <summary>
    /// 友達選択/非友達選択のボタン制御.
    /// </summary>
    public class AnswerFriendButtonBalloon : MonoBehaviour
    {
        /// <summary>
        /// 友達/非友達の表示/非表示制御用.
        /// </summary>
        /// <param name="active">true: 拡大しながら表示 false: 縮小アニメーション</param>
        public void NonFriendPopAnima(bool active)
        {
			if (active) {
				gameObject.SetActive (true);
				// ScaleFrom animates from the given scale to the current one, so setting scale one
				// and then tweening from zero makes the balloon grow from 0 to 1.
				transform.localScale = Vector3.one;
				Hashtable args = new Hashtable ();
				
				args.Clear ();
				args.Add ("islocal", true);
				args.Add ("scale", Vector3.zero);
				args.Add ("time", 0.2f);
				args.Add ("easetype", iTween.EaseType.easeOutQuint);
				iTween.ScaleFrom (gameObject, args);
			} else {
				gameObject.SetActive (true);
				// This branch sets scale zero and tweens from one, so the balloon shrinks from 1
				// to 0 and stays active at zero size.
				transform.localScale = Vector3.zero;
				Hashtable args = new Hashtable ();
				
				args.Clear ();
				args.Add ("islocal", true);
				args.Add ("scale", Vector3.one);
				args.Add ("time", 0.2f);
				args.Add ("easetype", iTween.EaseType.easeOutQuint);
				iTween.ScaleFrom (gameObject, args);
			}
        }
    }

}

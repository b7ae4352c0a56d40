/*
 * Base for animator state behaviours. On each state entry it caches the Animator and a
 * MonoBehaviour from the animator's GameObject, so derived states can reach them.
 */
using Animator = UnityEngine.Animator;
using AnimationInfo = UnityEngine.AnimatorStateInfo;
using StateMachineBehaviour = UnityEngine.StateMachineBehaviour;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Quaternion = UnityEngine.Quaternion;


using Mecanim = UnityEngine.Animator;
using GameObject = UnityEngine.GameObject;
using IEnumerator = System.Collections.IEnumerator;
using TextAsset = UnityEngine.TextAsset;
using LitJson;


using API;
using Academy.UI;
using Academy.Common;
using Academy.Story;
using Academy.Story.BaseClass;

namespace StateMachine
{
	public class UniStateMachine : StateMachineBehaviour
	{

		public Animator _animator{ get; private set; }
		public MonoBehaviour _mono{ get; private set; }

		public override void OnStateEnter (Animator animator, AnimationInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter (animator, stateInfo, layerIndex);
			_animator = animator;
			// GetComponent returns the first MonoBehaviour found on that object, or null if there
			// is none. Both properties stay unset until a state is first entered.
			_mono = animator.GetComponent<MonoBehaviour>();
		}
	}

}

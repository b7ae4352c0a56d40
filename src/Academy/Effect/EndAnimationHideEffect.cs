using UnityEngine;

namespace Academy.Effect
{
    public class EndAnimationHideEffect : MonoBehaviour
    {
        // 再生終了後に隠す.
        [SerializeField]
        private Animation animation_;

        private GameObject obj_;


        // Use this for initialization
        void Start()
        {
            obj_ = gameObject;
        }

        // Update is called once per frame
        void Update()
        {
            // The object is hidden as soon as the animation is not playing, including when the
            // animation never started.
            if (!animation_.isPlaying)
            {
                obj_.SetActive(false);
            }
        }
    }
}

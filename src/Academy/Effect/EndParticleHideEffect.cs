/*
 * Deactivates its GameObject on the first frame the assigned particle system is not playing. It
 * also exposes the system's full play length.
 */
using UnityEngine;

namespace Academy.Effect
{
    public class EndParticleHideEffect : MonoBehaviour
    {
        // 再生終了後に隠す.
        [SerializeField]
        private ParticleSystem particle_;


        public float time_length
        {
            // Duration plus start delay, so a 2 s system with a 0.5 s delay gives 2.5 s.
            get { return (particle_.duration + particle_.startDelay); }
        }

        //===================================================
        private GameObject obj_;


        // Use this for initialization
        void Start()
        {
            obj_ = gameObject;
        }

        // Update is called once per frame
        void Update()
        {
            // A system that has not started counts as not playing, so it hides at once.
            if( !particle_.isPlaying )
            {
                obj_.SetActive(false);
            }
        }
    }
}

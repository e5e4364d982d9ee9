/*
 * Returns this component to its UnityObjectPool once a legacy Animation started through Play has
 * finished. Update polls isPlaying every frame, but only after Play has set the started flag and
 * stored the pool.
 */
using UnityEngine;

namespace LB_ObjectPooling.Unity.AutoRecycleComponents
{
    public class AutoRecycleAnimation : MonoBehaviour
    {
        [SerializeField] private Animation m_animation;

        private bool m_bStartedPlaying;
        private UnityObjectPool m_unityObjectPool;

        private void Update()
        {
            // Without this flag, an instance that was spawned but not yet played would recycle at
            // once, because an idle Animation reports that it is not playing.
            if (m_bStartedPlaying == false)
            {
                return;
            }

            if (m_animation.isPlaying == false)
            {
                Recycle();
            }
        }

        private void Recycle()
        {
            m_unityObjectPool.Recycle(this);
            m_unityObjectPool = null;
            m_bStartedPlaying = false;
        }

        public void Play(UnityObjectPool _unityObjectPool)
        {
            m_unityObjectPool = _unityObjectPool;
            m_animation.Play();
            m_bStartedPlaying = true;
        }
    }
}

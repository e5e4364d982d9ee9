using System.Collections.Generic;
using UnityEngine;

namespace LB_ObjectPooling.Unity.AutoRecycleComponents
{
    /// <summary>
    /// Pooled effect that returns itself to the pool it was played from. This happens when the
    /// system stops, or on disable after Stop.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class AutoRecycleParticleSystem : MonoBehaviour, IObjectPoolable
    {
        [SerializeField] private ParticleSystem m_particleSystem;
        [SerializeField] private List<GameObject> m_liNonParticleVisuals;
        [SerializeField] private bool m_bScaleToEntityBounds;
        private UnityObjectPool m_unityObjectPool;
        private bool m_bStopped;

        public bool bScaleToEntityBounds { get { return m_bScaleToEntityBounds; } }

        public event System.Action<AutoRecycleParticleSystem> OnBeforeRecycleEvent;

        #region Init
        private void Awake()
        {
            ParticleSystem.MainModule mainModule = m_particleSystem.main;
            // The Callback stop action is what makes Unity call OnParticleSystemStopped below.
            // Recycling on stop depends on it.
            mainModule.stopAction = ParticleSystemStopAction.Callback;
        }
        #endregion

        public void Play(bool _bWithChildren, UnityObjectPool _unityObjectPool)
        {
            // Reset on every play so that a reused instance can be stopped again.
            m_bStopped = false;
            m_unityObjectPool = _unityObjectPool;
            EnableNonParticleVisuals(true);
            m_particleSystem.Play(_bWithChildren);
        }

        /// <param name="_bUnparent">Unparent particle system before stopping to prevent particles that are still alive from being recycled and then being played on another parent. This can happen because recycling is dependent on this object being active and particles can still die while this object is inactive if not unparented.</param>
        public void Stop(bool _bWithChildren, ParticleSystemStopBehavior _eStopBehavior, bool _bUnparent = true)
        {
            // Repeated Stop calls are ignored until the next Play.
            if (m_bStopped == true)
            {
                return;
            }

            EnableNonParticleVisuals(false);

            if (_bUnparent == true)
            {
                // Unparent to prevent old particle effects being (re)enabled to whatever object it is currently parented to
                transform.SetParent(null, true);
            }

            m_particleSystem.Stop(_bWithChildren, _eStopBehavior);
            m_bStopped = true;
        }

        private void OnDisable()
        {
            // OnParticleSystemStopped sometimes does not get called. Thus try to recycle onDisable if neccessary.
            if (m_bStopped == true)
            {
                // The delay runs as a coroutine on the pool, because this object is already
                // inactive.
                TryRecycle(0.1f);
            }
        }

        // Auto recycle if particle system stops
        private void OnParticleSystemStopped()
        {
            TryRecycle();
        }

        private void TryRecycle(float _fDelay = 0)
        {
            if (m_unityObjectPool != null)
            {
                // The pool reference is cleared before recycling. The stop callback and OnDisable
                // then cannot both recycle the same play.
                UnityObjectPool _pool = m_unityObjectPool;
                m_unityObjectPool = null;
                _pool.Recycle(this, _fDelay);
            }
        }

        /// <summary>
        /// Some VFX are made up of both particle effects and other objects - such as a booster blow or box break
        /// Use this method to de/activate the non-particle visuals such as a boost item that grows from small to large
        /// </summary>
        private void EnableNonParticleVisuals(bool _bEnable)
        {
            // A null list means the effect has only particle visuals.
            if (m_liNonParticleVisuals == null)
            {
                return;
            }

            for (int i = 0; i < m_liNonParticleVisuals.Count; i++)
            {
                m_liNonParticleVisuals[i].SetActive(_bEnable);
            }
        }

        /// <summary>
        /// Averages width and depth and ignores height. For example, collider size (2, 5, 4) gives
        /// scale (3, 3, 3).
        /// </summary>
        public Vector3 v3GetUniformalFXScaling(Vector3 _v3ColliderSize)
        {
            float _fXAndZAverage = (_v3ColliderSize.x + _v3ColliderSize.z) / 2;
            return new Vector3(_fXAndZAverage, _fXAndZAverage, _fXAndZAverage);
        }

        #region IObjectPoolable
        public void OnBeforeSpawn()
        {
        }

        public void OnBeforeRecycle()
        {
            // Listeners run before the pool deactivates the object and reparents it under the
            // pool.
            if (OnBeforeRecycleEvent != null)
            {
                OnBeforeRecycleEvent(this);
            }
        }

        public void OnPoolCulled()
        {
        }
        #endregion
    }
}

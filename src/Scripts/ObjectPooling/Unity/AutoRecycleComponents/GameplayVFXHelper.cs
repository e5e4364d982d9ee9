/*
 * Static shortcuts that spawn a pooled AutoRecycleParticleSystem from a prefab at a target
 * transform and play it, and that stop one so it can return itself. Each spawn fetches or creates
 * the prefab's shared pool through UnityObjectPooler.GetPool, spawns from it, then passes that
 * pool to Play so the system knows where to go back. The recycle helpers only stop the system. The
 * actual return happens later, in the system's own stopped or disable handling, and the caller's
 * reference is cleared through ref.
 */
using UnityEngine;

namespace LB_ObjectPooling.Unity.AutoRecycleComponents
{
    public static class GameplayVFXHelper
    {
        public static AutoRecycleParticleSystem SpawnParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, bool _bParented = true)
        {
            // A null prefab returns null without creating or touching any pool.
            if (_prefab != null)
            {
                // If this prefab has no pool yet, it is created as non-cullable, so scene-loading
                // clears leave it alone.
                UnityObjectPool _pool = UnityObjectPooler.GetPool(_prefab);
                // When parented, the effect follows the target; otherwise it is detached to the
                // root at the target's position and rotation.
                AutoRecycleParticleSystem _system = _pool.Spawn<AutoRecycleParticleSystem>(_tTarget.position, _tTarget.rotation, _bParented == true ? _tTarget : null);
                _system.Play(true, _pool);

                return _system;
            }
            return null;
        }

        public static AutoRecycleParticleSystem SpawnParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, Vector3 _v3TargetPoint, bool _bParented = true)
        {
            if (_prefab != null)
            {
                UnityObjectPool _pool = UnityObjectPooler.GetPool(_prefab);
                // Same as the first overload, but placed at the given point while keeping the
                // target's rotation.
                AutoRecycleParticleSystem _system = _pool.Spawn<AutoRecycleParticleSystem>(_v3TargetPoint, _tTarget.rotation, _bParented == true ? _tTarget : null);
                _system.Play(true, _pool);

                return _system;
            }
            return null;
        }

        public static AutoRecycleParticleSystem SpawnParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, Quaternion _rotation, Transform tParent = null)
        {
            if (_prefab != null)
            {
                UnityObjectPool _pool = UnityObjectPooler.GetPool(_prefab);
                // The parent comes only from tParent; the target supplies nothing but its
                // position.
                AutoRecycleParticleSystem _system = _pool.Spawn<AutoRecycleParticleSystem>(_tTarget.position, _rotation, tParent != null ? tParent : null);
                _system.Play(true, _pool);

                return _system;
            }
            return null;
        }

        public static AutoRecycleParticleSystem SpawnScaledParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, Vector3 _v3ColliderSize, bool _bParented = true)
        {
            if (_prefab != null)
            {
                UnityObjectPool _pool = UnityObjectPooler.GetPool(_prefab);
                AutoRecycleParticleSystem _system = _pool.Spawn<AutoRecycleParticleSystem>(_tTarget.position, _tTarget.rotation, _bParented ? _tTarget : null);

                // With bScaleToEntityBounds set, the collider size becomes the local scale
                // unchanged. Otherwise every axis gets the average of x and z; for example, size
                // (2, 5, 4) gives (3, 3, 3). The pool restores the prefab's scale on recycle.
                _system.transform.localScale = _prefab.bScaleToEntityBounds ? _v3ColliderSize : _system.v3GetUniformalFXScaling(_v3ColliderSize);
                _system.Play(true, _pool);

                return _system;
            }
            return null;
        }

        public static AutoRecycleParticleSystem SpawnScaledParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, Quaternion _rotation, Vector3 _v3ColliderSize, bool _bParented = true)
        {
            if (_prefab != null)
            {
                UnityObjectPool _pool = UnityObjectPooler.GetPool(_prefab);
                AutoRecycleParticleSystem _system = _pool.Spawn<AutoRecycleParticleSystem>(_tTarget.position, _rotation, _bParented ? _tTarget : null);

                // Same scaling rule as above, with an explicit rotation instead of the target's.
                _system.transform.localScale = _prefab.bScaleToEntityBounds ? _v3ColliderSize : _system.v3GetUniformalFXScaling(_v3ColliderSize);
                _system.Play(true, _pool);

                return _system;
            }
            return null;
        }

        public static void RecycleParticleSystem(ref AutoRecycleParticleSystem r_particleSystem, bool _bUnparent = false)
        {
            if (r_particleSystem != null)
            {
                // StopEmitting lets live particles finish, and the system recycles itself when it
                // reports stopped. Unparenting defaults to false here, unlike the default of Stop
                // itself.
                r_particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting, _bUnparent);
                // Clearing the caller's field keeps later calls from stopping an instance that may
                // already be back in the pool and reused.
                r_particleSystem = null;
            }
        }

        public static void RecycleParticleSystem(ref AutoRecycleParticleSystem r_particleSystem, bool _bClear, bool _bUnparent = false)
        {
            if (r_particleSystem != null)
            {
                // _bClear chooses StopEmittingAndClear, which removes live particles at once
                // instead of letting them die out.
                r_particleSystem.Stop(true, _bClear ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting, _bUnparent);
                r_particleSystem = null;
            }
        }
    }
}

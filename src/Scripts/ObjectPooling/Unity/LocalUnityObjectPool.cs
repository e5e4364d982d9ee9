/*
 * Pools instances of one prefab component without a scene object of its own. Idle instances wait
 * inactive under a given parent on a stack, and claimed ones are tracked in a set. Spawn claims an
 * instance, instantiating one when none is idle, then reparents, places and activates it. Recycle
 * deactivates it and puts it back under the idle parent. After Dispose, Spawn returns null and
 * Recycle does nothing; Dispose only drops references and destroys no instance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace LB_ObjectPooling.Unity
{
    public class LocalUnityObjectPool<T> : IDisposable where T: Component
    {
        private T p_prefab;
        private Transform m_tIdleParent;
        private Stack<T> m_stackIdleObjects;
        private HashSet<T> m_hashClaimedObjects;
        /// <summary>
        /// Used only to number instance names; a prefab named Bullet yields Bullet_0, Bullet_1, and
        /// so on.
        /// </summary>
        private int m_iCreatedObjects = 0;
        private bool m_bDisposed = false;

        public LocalUnityObjectPool(T _prefab, Transform _tIdleParent)
        {
            p_prefab = _prefab;
            m_tIdleParent = _tIdleParent;
            m_stackIdleObjects = new Stack<T>(8);
            m_hashClaimedObjects = new HashSet<T>();
        }

        public void Dispose()
        {
            m_tIdleParent = null;
            m_stackIdleObjects = null;
            m_hashClaimedObjects = null;
            m_bDisposed = true;
        }

        public T Spawn(Vector3 _v3Position, Quaternion _rotation)
        {
            // With no parent given, the spawned object stays under the idle parent and is simply
            // activated there.
            return Spawn(_v3Position, _rotation, m_tIdleParent);
        }

        public T Spawn(Vector3 _v3Position, Quaternion _rotation, Transform _transParent)
        {
            if (m_bDisposed)
            {
                return null;
            }

            T _object = ClaimObject();

            if (_object != null)
            {
                _object.transform.SetParent(_transParent);
                _object.transform.SetPositionAndRotation(_v3Position, _rotation);
                _object.gameObject.SetActive(true);

                return _object;
            }
            else
            {
                Debug.LogError(string.Format("Could not spawn object of type {0} in object pool for prefab {1}.", typeof(T), p_prefab));
                return null;
            }
        }

        /// <summary>
        /// Public claims skip activation and placement: the caller gets an inactive instance still
        /// under the idle parent, already counted as claimed, so it must come back through Recycle.
        /// </summary>
        public T ClaimObject()
        {
            CreateObjectIfNecessary();

            T _object = m_stackIdleObjects.Pop();

            if (_object != null)
            {
                m_hashClaimedObjects.Add(_object);
            }

            return _object;
        }

        private void CreateObjectIfNecessary()
        {
            if (m_stackIdleObjects.Count == 0)
            {
                // New instances start inactive under the idle parent, so nothing becomes visible
                // until Spawn activates them.
                T _object = UnityEngine.Object.Instantiate(p_prefab, m_tIdleParent);
                _object.name = string.Format("{0}_{1}", p_prefab.name, m_iCreatedObjects);
                _object.gameObject.SetActive(false);
                _object.transform.SetParent(m_tIdleParent);

                m_stackIdleObjects.Push(_object);
                ++m_iCreatedObjects;
            }
        }

        public void Recycle(T _object)
        {
            if (m_bDisposed)
            {
                return;
            }

            // Remove both tests membership and untracks the object. Recycling an object twice, or
            // one from another pool, therefore logs an error instead of pushing a duplicate.
            if (m_hashClaimedObjects.Remove(_object) == true)
            {
                _object.gameObject.SetActive(false);
                _object.transform.SetParent(m_tIdleParent);
                m_stackIdleObjects.Push(_object);
            }
            else
            {
                // The null-conditional keeps the log message from throwing when a null object is
                // passed.
                Debug.LogError(string.Format("Could not recycle object {0} of type {1} in object pool for prefab {2}.", _object?.name, typeof(T), p_prefab));
            }
        }
    }
}

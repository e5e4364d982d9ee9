/*
 * A scene component that pools instances of one prefab, either given directly or loaded as an
 * Addressable asset, keeping idle instances inactive as its own children. Spawn claims an
 * instance, creating one when the idle stack is empty, calls OnBeforeSpawn, then reparents, places
 * and activates it. Recycle, optionally after a delay, calls OnBeforeRecycle, deactivates the
 * instance, returns it under the pool and restores the prefab's local scale. On destruction it
 * culls its children, releases any Addressable handle and has UnityObjectPooler drop the pool.
 * Initialize or InitializeAddressable must run before the first spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LB_ObjectPooling.Unity
{
    public class UnityObjectPool : MonoBehaviour
    {
        private Component p_prefab;
        private Stack<Component> m_stackIdleObjects = new Stack<Component>(8);
        private HashSet<Component> m_hashClaimedObjects = new HashSet<Component>();
        private int m_iCreatedObjects = 0;
        /// <summary>
        /// Set in OnDestroy. From then on Spawn returns null and Recycle returns early, because the
        /// collections have been nulled.
        /// </summary>
        private bool m_bDestroyed = false;
        /// <summary>
        /// Set when UnityObjectPooler's clear calls OnBeforeDestroy first, so OnDestroy does not
        /// cull the children a second time.
        /// </summary>
        private bool m_bOnBeforeDestroyInvoked = false;
        /// <summary>
        /// Valid only for addressable pools; OnDestroy releases it.
        /// </summary>
        private AsyncOperationHandle<GameObject> m_visualHandle;
        private bool m_bAddressable = false;
        /// <summary>
        /// The prefab's scale, restored on recycle because scaled spawns change the instance's
        /// localScale.
        /// </summary>
        private Vector3 m_vecLocalScaleCache;
        private string m_strAssetGUID;


        private void OnDestroy()
        {
            if (m_bOnBeforeDestroyInvoked == false)
            {
                OnBeforeDestroy();
            }

            m_bDestroyed = true;

            // Only addressable pools hold a valid handle. The pool is unregistered by GUID before
            // the asset its prefab came from is released.
            if (m_visualHandle.IsValid() == true)
            {
                UnityObjectPooler.OnAddressablePoolDestroyed(m_strAssetGUID);
                m_strAssetGUID = null;

                Addressables.Release(m_visualHandle);
            }

            // Removes this pool from the prefab registry and from the cullable and blocked
            // collections.
            if (p_prefab != null)
            {
                UnityObjectPooler.OnPoolDestroyed(p_prefab.gameObject, this);
            }

            m_stackIdleObjects.Clear();
            m_hashClaimedObjects.Clear();

            m_stackIdleObjects = null;
            m_hashClaimedObjects = null;
            p_prefab = null;
        }

        /// <summary>
        /// Must run before any spawn, since CreateObjectIfNecessary instantiates p_prefab. It also
        /// renames the pool GameObject after the prefab.
        /// </summary>
        public void Initialize(Component _prefab)
        {
            p_prefab = _prefab;
            m_vecLocalScaleCache = _prefab.transform.localScale;

            gameObject.name = "ObjectPool_" + _prefab.name;
        }

        public void InitializeAddressable<T>(ComponentReference<T> _ref) where T : Component
        {
            m_bAddressable = true;

            m_strAssetGUID = _ref.AssetGUID;
            m_visualHandle = Addressables.LoadAssetAsync<GameObject>(_ref);
            // WaitForCompletion blocks until the asset has loaded, so the pool is usable as soon
            // as this method returns.
            m_visualHandle.WaitForCompletion();

            Initialize(m_visualHandle.Result.GetComponent<T>());
        }

        /// <summary>
        /// Destroys every current child of the pool and calls OnPoolCulled on those that have an
        /// IObjectPoolable. Idle instances are always children. Spawned ones are children only if
        /// they kept the pool as parent, so instances reparented elsewhere survive.
        /// </summary>
        internal void OnBeforeDestroy()
        {
            if (transform == null)
            {
                Debug.Log("Transform of object pool is null. Returning");
                return;
            }

            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform _transPooledObject = transform.GetChild(i);

                if (_transPooledObject == null)
                {
                    continue;
                }

                IObjectPoolable objectPoolable = _transPooledObject.gameObject.GetComponent<IObjectPoolable>();

                if (objectPoolable != null)
                {
                    objectPoolable.OnPoolCulled();
                }

                Destroy(_transPooledObject.gameObject);
            }

            m_bOnBeforeDestroyInvoked = true;
        }

        public T Spawn<T>(Vector3 _v3Position, Quaternion _rotation) where T : Component
        {
            // The default parent is the pool itself, so an active instance stays among the pool's
            // children and is destroyed along with it.
            return Spawn<T>(_v3Position, _rotation, transform);
        }

        public T Spawn<T>(Vector3 _v3Position, Quaternion _rotation, Transform _transParent) where T : Component
        {
            if (m_bDestroyed)
            {
                return null;
            }

            T _object = ClaimObject<T>();

            if (_object != null)
            {
                // The cast tests the claimed component itself, not its siblings, so the callback
                // fires only when the pooled type implements IObjectPoolable.
                IObjectPoolable objectPoolable = _object as IObjectPoolable;

                if (objectPoolable != null)
                {
                    objectPoolable.OnBeforeSpawn();
                }

                // OnBeforeSpawn has already run at this point, while the object was still inactive
                // and under the pool.
                _object.transform.SetParent(_transParent);
                _object.transform.SetPositionAndRotation(_v3Position, _rotation);
                _object.gameObject.SetActive(true);

                return _object;
            }
            else
            {
                Debug.LogError(string.Format("Could not spawn object of type {0} in object pool {1}.", typeof(T), name));
                return null;
            }
        }

        public T ClaimObject<T>() where T : Component
        {
            CreateObjectIfNecessary();

            // If the idle instance is not a T, this yields null and Spawn logs an error.
            T _object = m_stackIdleObjects.Pop() as T;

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
                // Instantiated under the pool and deactivated straight away, so a new instance
                // looks the same as a recycled one.
                Component _object = UnityEngine.Object.Instantiate(p_prefab, transform);
                _object.name = string.Format("{0}_{1}", p_prefab.name, m_iCreatedObjects);
                _object.gameObject.SetActive(false);
                _object.transform.SetParent(transform);

                m_stackIdleObjects.Push(_object);
                ++m_iCreatedObjects;
            }
        }

        public void Recycle<T>(T _object, float _fDelay = 0) where T : Component
        {
            if (m_bDestroyed)
            {
                return;
            }

            // A positive delay defers the whole call, including the claimed check, to a coroutine
            // on this pool. Unity stops that coroutine if the pool's GameObject is destroyed or
            // deactivated.
            if (_fDelay > 0)
            {
                StartCoroutine(coroRecycleDelayed(_object, _fDelay));
                return;
            }

            // Only claimed objects are taken back; a second recycle of the same object logs an
            // error instead of pushing a duplicate.
            if (m_hashClaimedObjects.Contains(_object) == true)
            {
                IObjectPoolable objectPoolable = _object as IObjectPoolable;

                if (objectPoolable != null)
                {
                    objectPoolable.OnBeforeRecycle();
                }

                m_hashClaimedObjects.Remove(_object);
                _object.gameObject.SetActive(false);
                _object.transform.SetParent(transform);
                // Resets any scale applied at spawn time, such as collider-based VFX scaling, to
                // the prefab's cached scale.
                _object.transform.localScale = m_vecLocalScaleCache;
                m_stackIdleObjects.Push(_object);
            }
            else
            {
                Debug.LogError(string.Format("Could not recycle object {0} of type {1} in object pool {2}.", _object?.name, typeof(T), name), this);
            }
        }

        private IEnumerator coroRecycleDelayed(Component _object, float _fDelay)
        {
            yield return new WaitForSeconds(_fDelay);

            // Calls with the default delay of 0, so this second pass goes straight to the claimed
            // check.
            Recycle(_object);
        }
    }
}

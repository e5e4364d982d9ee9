/*
 * A static registry that hands out one UnityObjectPool per prefab GameObject, or per Addressable
 * asset GUID, creating the pool's GameObject in the gameplay core scene on first request. Spawn,
 * ClaimObject and Recycle all go through GetPool, so the first use of a new prefab creates its
 * pool. Pools flagged cullable at creation are destroyed when the scene manager raises its
 * pool-clearing event, except those currently blocked. Pools report their own destruction back, so
 * the registries drop them.
 */
using System.Collections.Generic;
using UnityEngine;
using MM.SceneManagement;
using UnityEngine.AddressableAssets;
using LB_Utility.Unity;
using UnityEngine.SceneManagement;

namespace LB_ObjectPooling.Unity
{
    /// <summary>
    /// Object spawner / recycler. Uses one UnityObjectPool instance for each prefab / Type combo.
    /// </summary>
    public static class UnityObjectPooler
    {
        /// <summary>
        /// Keyed by the prefab's GameObject, so different components requested from the same prefab
        /// share one pool.
        /// </summary>
        private static Dictionary<GameObject, UnityObjectPool> s_dictObjectPools = new Dictionary<GameObject, UnityObjectPool>();
        /// <summary>
        /// Keyed by the asset GUID of the component reference.
        /// </summary>
        private static Dictionary<string, UnityObjectPool> s_dictAddressableObjectPools = new Dictionary<string, UnityObjectPool>();
        /// <summary>
        /// Pools destroyed on each scene-loading clear; a pool only joins this list at the moment
        /// it is created.
        /// </summary>
        private static List<UnityObjectPool> s_liCullablePools = new List<UnityObjectPool>();
        /// <summary>
        /// Blocked pools are skipped by a clear but stay in the cullable list, so a later clear
        /// culls them once they are unblocked.
        /// </summary>
        private static HashSet<UnityObjectPool> s_hashBlockedCullablePools = new HashSet<UnityObjectPool>();

        #region Init
        /// <summary>
        /// Runs automatically at startup and subscribes once to the scene manager's clear event.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void AddClearPoolsListener()
        {
            UnitySceneManager.OnSceneLoadingClearPoolEvent += OnClearPoolEvent;
        }

        private static void OnClearPoolEvent()
        {
            // Iterates in reverse because entries are removed by index inside the loop.
            for (int i = s_liCullablePools.Count - 1; i >= 0; i--)
            {
                UnityObjectPool _pool = s_liCullablePools[i];

                // Entries whose pool is already destroyed are just removed from the list.
                if ((_pool != null) && (_pool.gameObject != null))
                {
                    if (s_hashBlockedCullablePools.Contains(_pool) == true)
                    {
                        LB_Utility.Unity.DebugHelper.Log("The culling of pool " + _pool.name + " did not happen as it was blocked.", LogPrefix.UnityObjectPooler);
                        continue;
                    }

                    // Invokes some pool callbacks for optimization and to prevent errors
                    _pool.OnBeforeDestroy();

                    // Destroy takes effect at the end of the frame. The pool's OnDestroy then
                    // skips child culling and calls OnPoolDestroyed, whose list removal finds
                    // nothing because the entry is removed below.
                    UnityEngine.Object.Destroy(_pool.gameObject);
                }

                s_liCullablePools[i] = null;
                s_liCullablePools.RemoveAt(i);
            }
        }
        #endregion

        /// <summary>
        /// With no parent, the spawned object is detached from the pool to the scene root.
        /// </summary>
        public static T Spawn<T>(T _prefab, Vector3 _v3Position, Quaternion _rotation, bool _bCullable = false) where T : Component
        {
            return Spawn(_prefab, _v3Position, _rotation, null, _bCullable);
        }

        public static T Spawn<T>(T _prefab, Vector3 _v3Position, Quaternion _rotation, Transform _transParent, bool _bCullable = false) where T : Component
        {
            // _bCullable only matters if this call creates the pool; an existing pool keeps its
            // original status.
            UnityObjectPool _objectPool = GetPool(_prefab, _bCullable);

            if (_objectPool != null)
            {
                return _objectPool.Spawn<T>(_v3Position, _rotation, _transParent);
            }
            else
            {
                Debug.LogError("Could not find/create object pool for prefab " + _prefab.name);
                return null;
            }
        }

        /// <summary>
        /// Returns an inactive instance still under the pool, already counted as claimed; it must
        /// be recycled through the same prefab.
        /// </summary>
        public static T ClaimObject<T>(T _prefab) where T : Component
        {
            UnityObjectPool _objectPool = GetPool(_prefab);

            if (_objectPool != null)
            {
                return _objectPool.ClaimObject<T>();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The prefab selects the pool, so passing a prefab other than the one spawned from creates
        /// or finds that prefab's pool, which then logs a recycle error.
        /// </summary>
        public static void Recycle<T>(T _prefab, T _object, float _fDelay = 0) where T : Component
        {
            UnityObjectPool _objectPool = GetPool(_prefab);

            if (_objectPool != null)
            {
                _objectPool.Recycle(_object, _fDelay);
            }
            else
            {
                Debug.LogError("Could not find/create object pool for prefab " + _object.name);
            }
        }

        public static UnityObjectPool GetPool<T>(T _prefab, bool _bCullablePool = false) where T : Component
        {
            if (s_dictObjectPools.ContainsKey(_prefab.gameObject) == true)
            {
                return s_dictObjectPools[_prefab.gameObject];
            }

            // The pool GameObject is moved to the gameplay core scene so it lives there rather
            // than in whichever scene is active.
            UnityObjectPool _objectPool = (new GameObject("ObjectPool", typeof(UnityObjectPool))).GetComponent<UnityObjectPool>();
            SceneManager.MoveGameObjectToScene(_objectPool.gameObject, UnitySceneManager.GameplayCoreScene);

            s_dictObjectPools.Add(_prefab.gameObject, _objectPool);

            if (_bCullablePool == true)
            {
                s_liCullablePools.Add(_objectPool);
            }

            // Initialize renames the pool after the prefab and caches its scale.
            _objectPool.Initialize(_prefab);

            return _objectPool;
        }

        public static UnityObjectPool GetAddressablePool<T>(ComponentReference<T> _ref, bool _bCullablePool = false) where T : Component
        {
            // Cached by GUID, so a repeat call returns the same pool even if it passes a different
            // cullable flag.
            if (s_dictAddressableObjectPools.ContainsKey(_ref.AssetGUID) == true)
            {
                return s_dictAddressableObjectPools[_ref.AssetGUID];
            }

            UnityObjectPool _objectPool = (new GameObject("ObjectPool", typeof(UnityObjectPool))).GetComponent<UnityObjectPool>();
            SceneManager.MoveGameObjectToScene(_objectPool.gameObject, UnitySceneManager.GameplayCoreScene);

            s_dictAddressableObjectPools.Add(_ref.AssetGUID, _objectPool);

            if (_bCullablePool == true)
            {
                s_liCullablePools.Add(_objectPool);
            }

            // Loads the asset synchronously before the pool is returned.
            _objectPool.InitializeAddressable(_ref);

            return _objectPool;
        }

        public static void OnPoolDestroyed(GameObject _poolPrefab, UnityObjectPool _pool)
        {
            // The ContainsKey check covers pools never registered under this prefab, such as
            // addressable ones.
            if (s_dictObjectPools.ContainsKey(_poolPrefab) == true)
            {
                s_dictObjectPools.Remove(_poolPrefab);
            }

            s_liCullablePools.Remove(_pool);
            s_hashBlockedCullablePools.Remove(_pool);
        }

        public static void OnAddressablePoolDestroyed(string _strGuid)
        {
            // Ignores GUIDs that are not registered.
            if (s_dictAddressableObjectPools.ContainsKey(_strGuid) == false)
            {
                return;
            }

            s_dictAddressableObjectPools.Remove(_strGuid);
        }

        #region Culling
        /// <summary>
        /// Blocking lasts until unblocked or the pool is destroyed. Because it is a set, a second
        /// block adds nothing, and one unblock clears it.
        /// </summary>
        public static void BlockCullableObjectPool(UnityObjectPool _pool)
        {
            s_hashBlockedCullablePools.Add(_pool);
            DebugHelper.Log("Pool " + _pool.name + " is now blocked from culling", LogPrefix.UnityObjectPooler);
        }

        public static void UnblockCullableObjectPool(UnityObjectPool _pool)
        {
            s_hashBlockedCullablePools.Remove(_pool);
            DebugHelper.Log("Pool " + _pool.name + " is now unblocked from culling", LogPrefix.UnityObjectPooler);
        }
        #endregion
    }
}

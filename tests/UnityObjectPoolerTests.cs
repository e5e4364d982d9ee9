/*
 * Tests the static UnityObjectPooler, which keeps one pool per prefab or addressable reference and
 * hands out, places and takes back clones. Because the pooler is shared, each test uses prefabs
 * with names of its own. Pools are compared by identity through GetPool, which returns the same
 * pool until that pool is destroyed or culled on a scene load.
 */
using LB_ObjectPooling.Unity;
using MM.SceneManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace LB_ObjectPooling.Tests
{
    public class UnityObjectPoolerTests
    {
        [Fact]
        public void SpawnClonesThePrefabIntoItsOwnPoolAndPlacesTheClone()
        {
            Poolable _prefab = Host.Prefab<Poolable>("Crate");
            Transform _parent = new GameObject("Shelf").transform;
            UnityObjectPool _pool = UnityObjectPooler.GetPool(_prefab);
            Poolable _crate = UnityObjectPooler.Spawn(_prefab, new Vector3(1, 2, 3), new Quaternion(0, 1, 0, 0), _parent);

            // Pools are named ObjectPool_ plus the prefab name and live in the active scene.
            // Clones are numbered from 0 in creation order, so Crate_0 then Crate_1, and each
            // Spawn calls OnBeforeSpawn once.
            Assert.Same(_pool, UnityObjectPooler.GetPool(_prefab));
            Assert.Equal("ObjectPool_Crate", _pool.name);
            Assert.Equal(UnitySceneManager.GameplayCoreScene, _pool.gameObject.scene);
            Assert.Equal("Crate_0", _crate.name);
            Assert.Same(_parent, _crate.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), _crate.transform.position);
            Assert.Equal(new Quaternion(0, 1, 0, 0), _crate.transform.rotation);
            Assert.True(_crate.gameObject.activeInHierarchy);
            Assert.Equal(1, _crate.m_iSpawned);
            Assert.Equal("Crate_1", UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity).name);
        }

        [Fact]
        public void ClaimObjectHandsOutAnIdleCloneWithoutPlacingIt()
        {
            Poolable _prefab = Host.Prefab<Poolable>("Rock");
            Poolable _rock = UnityObjectPooler.ClaimObject(_prefab);

            // ClaimObject leaves the clone inactive under the pool and calls no OnBeforeSpawn. A
            // second claim makes a new clone, since the first was never recycled.
            Assert.False(_rock.gameObject.activeSelf);
            Assert.Same(UnityObjectPooler.GetPool(_prefab).transform, _rock.transform.parent);
            Assert.Equal(0, _rock.m_iSpawned);
            Assert.NotSame(_rock, UnityObjectPooler.ClaimObject(_prefab));
        }

        [Fact]
        public void RecycleReturnsTheCloneToItsPoolWithThePrefabsScale()
        {
            Poolable _prefab = Host.Prefab<Poolable>("Barrel");
            _prefab.transform.localScale = new Vector3(2, 2, 2);
            Poolable _barrel = UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity);
            _barrel.transform.localScale = new Vector3(5, 5, 5);
            UnityObjectPooler.Recycle(_prefab, _barrel);

            Assert.Equal(1, _barrel.m_iRecycled);
            Assert.False(_barrel.gameObject.activeSelf);
            Assert.Same(UnityObjectPooler.GetPool(_prefab).transform, _barrel.transform.parent);
            // The scale of 5 set on the clone is reset to the prefab's 2 on recycle, and
            // OnBeforeRecycle ran once.
            Assert.Equal(new Vector3(2, 2, 2), _barrel.transform.localScale);
            Assert.Same(_barrel, UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity));
        }

        [Fact]
        public void RecycleWithADelayHappensOnceTheDelayHasPassed()
        {
            Poolable _prefab = Host.Prefab<Poolable>("Arrow");
            Poolable _arrow = UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity);
            UnityObjectPooler.Recycle(_prefab, _arrow, 1f);

            // With a delay of 1, the clone is still active after 0.5 and is recycled once the
            // second 0.5 has passed.
            Engine.Frame(0.5f);
            Assert.True(_arrow.gameObject.activeSelf);
            Engine.Frame(0.5f);
            Assert.False(_arrow.gameObject.activeSelf);
        }

        [Fact]
        public void RecyclingAnObjectThePoolDidNotHandOutLogsAnErrorAndDoesNotPoolIt()
        {
            Poolable _prefab = Host.Prefab<Poolable>("Lamp");
            Poolable _stranger = Host.Prefab<Poolable>("Stranger");

            Assert.Contains("Error: Could not recycle object Stranger", Host.Log(() => UnityObjectPooler.Recycle(_prefab, _stranger)));
            // Lamp_0 shows the stranger did not become the pool's first clone.
            Assert.Equal("Lamp_0", UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity).name);
        }

        [Fact]
        public void DestroyingAPoolCullsItsIdleClonesAndThePoolerForgetsIt()
        {
            Poolable _prefab = Host.Prefab<Poolable>("Vase");
            UnityObjectPool _pool = UnityObjectPooler.GetPool(_prefab);
            Poolable _idle = UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity);
            Poolable _inUse = UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity);
            UnityObjectPooler.Recycle(_prefab, _idle);

            Object.Destroy(_pool.gameObject);
            Engine.Frame(0.1f);

            // Only the idle clone is culled: OnPoolCulled ran once and it is destroyed. Unity's
            // overloaded == reports a destroyed object as null while the C# reference is not null,
            // which is why these checks use == rather than Assert.Null.
            Assert.Equal(1, _idle.m_iCulled);
            Assert.True(_idle == null);
            Assert.NotSame(_pool, UnityObjectPooler.GetPool(_prefab));
            // The destroyed pool no longer spawns, and Recycle leaves the clone that was still in
            // use active.
            Assert.Null(_pool.Spawn<Poolable>(new Vector3(), Quaternion.identity));
            _pool.Recycle(_inUse);
            Assert.True(_inUse.gameObject.activeSelf);
        }

        [Fact]
        public void LoadingASceneCullsCullablePoolsUnlessBlocked()
        {
            Poolable _cullablePrefab = Host.Prefab<Poolable>("Shell");
            Poolable _blockedPrefab = Host.Prefab<Poolable>("Flag");
            Poolable _keptPrefab = Host.Prefab<Poolable>("Tree");
            // Passing true makes a pool cullable; a pool obtained without it survives scene loads.
            UnityObjectPool _cullable = UnityObjectPooler.GetPool(_cullablePrefab, true);
            UnityObjectPool _blocked = UnityObjectPooler.GetPool(_blockedPrefab, true);
            UnityObjectPool _kept = UnityObjectPooler.GetPool(_keptPrefab);
            UnityObjectPooler.BlockCullableObjectPool(_blocked);

            string _strLog = Host.Log(() =>
            {
                // LoadScene raises OnSceneLoadingClearPoolEvent before loading the scene
                // additively. By the following frame, the unblocked cullable pool is gone and the
                // blocked one is kept, with a log line naming it.
                UnitySceneManager.LoadScene("Level1");
                Engine.Frame(0.1f);
            });

            Assert.True(_cullable == null);
            Assert.NotSame(_cullable, UnityObjectPooler.GetPool(_cullablePrefab));
            Assert.Contains("[UnityObjectPooler] The culling of pool ObjectPool_Flag did not happen as it was blocked.", _strLog);
            Assert.Same(_blocked, UnityObjectPooler.GetPool(_blockedPrefab));
            Assert.Same(_kept, UnityObjectPooler.GetPool(_keptPrefab));

            // Once unblocked, the next scene load culls that pool too.
            UnityObjectPooler.UnblockCullableObjectPool(_blocked);
            UnitySceneManager.LoadScene("Level2");
            Engine.Frame(0.1f);
            Assert.True(_blocked == null);
        }

        [Fact]
        public void AddressablePoolLoadsThePrefabByItsGuidUntilThePoolIsDestroyed()
        {
            Poolable _prefab = Host.Prefab<Poolable>("Coin");
            // The prefab is registered in the catalog under the guid, and the pool loads it from
            // there. Separate references with the same guid share one pool until that pool is
            // destroyed.
            Engine.AddToCatalog("coin-guid", _prefab.gameObject);
            UnityObjectPool _pool = UnityObjectPooler.GetAddressablePool(new ComponentReference<Poolable>("coin-guid"));

            Assert.Same(_pool, UnityObjectPooler.GetAddressablePool(new ComponentReference<Poolable>("coin-guid")));
            Assert.Equal("Coin_0", _pool.Spawn<Poolable>(new Vector3(), Quaternion.identity).name);

            Object.Destroy(_pool.gameObject);
            Engine.Frame(0.1f);
            Assert.NotSame(_pool, UnityObjectPooler.GetAddressablePool(new ComponentReference<Poolable>("coin-guid")));
        }
    }
}

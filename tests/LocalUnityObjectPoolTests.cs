/*
 * Checks LocalUnityObjectPool, built from a prefab and a parent for its idle clones, including its
 * behavior after Dispose and when handed an object it did not create.
 */
using LB_ObjectPooling.Unity;
using UnityEngine;
using Xunit;

namespace LB_ObjectPooling.Tests
{
    public class LocalUnityObjectPoolTests
    {
        [Fact]
        public void SpawnsClaimsAndRecyclesUntilDisposed()
        {
            Transform _idleParent = new GameObject("Idle").transform;
            Transform _branch = new GameObject("Branch").transform;
            LocalUnityObjectPool<Poolable> _pool = new LocalUnityObjectPool<Poolable>(Host.Prefab<Poolable>("Leaf"), _idleParent);
            Poolable _leaf = _pool.Spawn(new Vector3(1, 0, 0), Quaternion.identity);
            Poolable _other = _pool.Spawn(new Vector3(), Quaternion.identity, _branch);

            // Without a parent argument, the clone goes under the idle parent yet is active; with
            // a parent argument, it goes under that parent.
            Assert.Same(_idleParent, _leaf.transform.parent);
            Assert.Equal(new Vector3(1, 0, 0), _leaf.transform.position);
            Assert.True(_leaf.gameObject.activeSelf);
            Assert.Same(_branch, _other.transform.parent);

            _pool.Recycle(_leaf);
            Assert.False(_leaf.gameObject.activeSelf);
            Assert.Same(_leaf, _pool.ClaimObject());

            // After Dispose, Spawn returns null and Recycle leaves the object active.
            _pool.Dispose();
            Assert.Null(_pool.Spawn(new Vector3(), Quaternion.identity));
            _pool.Recycle(_other);
            Assert.True(_other.gameObject.activeSelf);
        }

        [Fact]
        public void RecyclingAnObjectItDidNotHandOutLogsAnError()
        {
            LocalUnityObjectPool<Poolable> _pool = new LocalUnityObjectPool<Poolable>(Host.Prefab<Poolable>("Pebble"), null);
            Poolable _stranger = Host.Prefab<Poolable>("Stranger");

            Assert.Contains("Error: Could not recycle object Stranger", Host.Log(() => _pool.Recycle(_stranger)));
            // The first clone is still named Pebble_0, so the stranger was not taken in.
            Assert.Equal("Pebble_0", _pool.ClaimObject().name);
        }
    }
}

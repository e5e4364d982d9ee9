/*
 * Covers the plain ObjectPool: CreateObject reuses a recycled object before making a new one, and
 * Recycle logs an error and keeps nothing when given an object the pool never handed out.
 */
using System.Collections.Generic;
using Xunit;

namespace LB_ObjectPooling.Tests
{
    public class ObjectPoolTests
    {
        [Fact]
        public void CreateObjectHandsOutARecycledObjectOrANewOne()
        {
            ObjectPool<List<int>> _pool = new ObjectPool<List<int>>();
            List<int> _first = _pool.CreateObject();

            // With no recycle in between, each call makes a new list.
            Assert.NotSame(_first, _pool.CreateObject());
            _pool.Recycle(_first);
            Assert.Same(_first, _pool.CreateObject());
        }

        [Fact]
        public void RecyclingAnObjectItNeverHandedOutLogsAnErrorAndDoesNotPoolIt()
        {
            ObjectPool<List<int>> _pool = new ObjectPool<List<int>>();
            List<int> _stranger = new List<int>();

            Assert.Contains("Error: Could not recycle object", Host.Log(() => _pool.Recycle(_stranger)));
            Assert.NotSame(_stranger, _pool.CreateObject());
        }
    }
}

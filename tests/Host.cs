/*
 * Shared setup for the tests: Host starts the engine once, builds inactive prefabs, particle
 * effects and rotated targets, and captures console output. Poolable counts the pool callbacks it
 * receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using UnityEngine;
using Xunit;

// The engine and the pooler are static: the tests run one at a time, each with its own prefabs
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LB_ObjectPooling.Tests
{
    // The host's part: the start, the prefabs a scene would hold, and the log
    public static class Host
    {
        /// <summary>
        /// The static constructor runs before any Host member is first used, so a test that builds
        /// its objects through Host finds the engine already started.
        /// </summary>
        static Host()
        {
            Engine.Start(typeof(UnityObjectPooler).Assembly);
        }

        // A prefab is an asset: it is built inactive, so it gets no messages
        public static T Prefab<T>(string _strName) where T : Component
        {
            GameObject _prefab = new GameObject(_strName);
            _prefab.SetActive(false);
            return _prefab.AddComponent<T>();
        }

        public static AutoRecycleParticleSystem Effect(string _strName, bool _bScaleToEntityBounds = false)
        {
            AutoRecycleParticleSystem _prefab = Prefab<AutoRecycleParticleSystem>(_strName);
            GameObject _visual = new GameObject("Visual");
            _visual.transform.SetParent(_prefab.transform);
            // The fields are set by name, so these strings must match the private field names in
            // AutoRecycleParticleSystem.
            Engine.SetField(_prefab, "m_particleSystem", _prefab.gameObject.AddComponent<ParticleSystem>());
            Engine.SetField(_prefab, "m_liNonParticleVisuals", new List<GameObject> { _visual });
            Engine.SetField(_prefab, "m_bScaleToEntityBounds", _bScaleToEntityBounds);
            return _prefab;
        }

        public static Transform Target(string _strName, Vector3 _v3Position)
        {
            Transform _target = new GameObject(_strName).transform;
            // The rotation (0, 1, 0, 0) differs from identity, so a clone that copied the target's
            // rotation can be told from one that did not.
            _target.SetPositionAndRotation(_v3Position, new Quaternion(0, 1, 0, 0));
            return _target;
        }

        public static string Log(Action _action)
        {
            TextWriter _console = Console.Out;
            StringWriter _writer = new StringWriter();
            Console.SetOut(_writer);

            try
            {
                _action();
            }
            finally
            {
                // Restoring the writer in finally keeps later output on the real console even if
                // the action throws. The returned text is what the tests search for pool errors.
                Console.SetOut(_console);
            }

            return _writer.ToString();
        }
    }

    public class Poolable : MonoBehaviour, IObjectPoolable
    {
        /// <summary>
        /// The tests compare these counters against 0 or 1 to see which callbacks ran.
        /// </summary>
        public int m_iSpawned;
        public int m_iRecycled;
        public int m_iCulled;

        public void OnBeforeSpawn()
        {
            m_iSpawned++;
        }

        public void OnBeforeRecycle()
        {
            m_iRecycled++;
        }

        public void OnPoolCulled()
        {
            m_iCulled++;
        }
    }
}

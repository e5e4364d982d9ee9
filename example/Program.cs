/*
 * Drives the pooling scripts end to end. Two inactive prefabs get their private fields written by
 * Engine.SetField. A particle effect is spawned at a target and recycled through
 * GameplayVFXHelper, then an animation effect is spawned through UnityObjectPooler and frames are
 * stepped until its GameObject goes inactive. An additive scene load ends the run. Engine.Start
 * must come first, so the scripts' [RuntimeInitializeOnLoadMethod] methods have run before any
 * pooler call.
 */
using System.Collections.Generic;
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using MM.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part: start the engine with the scripts, build the prefabs a scene would hold, step the frames.
// A prefab is an asset: it is built inactive, so it gets no messages.
Engine.Start(typeof(UnityObjectPooler).Assembly);

GameObject _sparksObject = new GameObject("Sparks");
_sparksObject.SetActive(false);
GameObject _glow = new GameObject("Glow");
_glow.transform.SetParent(_sparksObject.transform);
AutoRecycleParticleSystem _sparksPrefab = _sparksObject.AddComponent<AutoRecycleParticleSystem>();
// Engine.Clone copies only fields that are public or marked [SerializeField], and it remaps
// references into the cloned hierarchy, list items included. So when m_liNonParticleVisuals is
// such a field, each spawned copy lists its own Glow rather than the prefab's.
Engine.SetField(_sparksPrefab, "m_particleSystem", _sparksObject.AddComponent<ParticleSystem>());
Engine.SetField(_sparksPrefab, "m_liNonParticleVisuals", new List<GameObject> { _glow });

GameObject _explosionObject = new GameObject("Explosion");
_explosionObject.SetActive(false);
Animation _animation = _explosionObject.AddComponent<Animation>();
_animation.clip = new AnimationClip { length = 0.5f };
AutoRecycleAnimation _explosionPrefab = _explosionObject.AddComponent<AutoRecycleAnimation>();
Engine.SetField(_explosionPrefab, "m_animation", _animation);

Transform _target = new GameObject("Target").transform;
_target.position = new Vector3(1, 0, 2);

AutoRecycleParticleSystem _sparks = GameplayVFXHelper.SpawnParticleSystem(_sparksPrefab, _target);
Debug.Log($"Spawned {_sparks.name} at {_sparks.transform.position} under {_sparks.transform.parent.name}, glow shown: {_sparks.transform.GetChild(0).gameObject.activeSelf}");
_sparks.OnBeforeRecycleEvent += _system => Debug.Log($"{_system.name} has stopped and goes back to {UnityObjectPooler.GetPool(_sparksPrefab).name}");
Engine.Frame(0.1f);
GameplayVFXHelper.RecycleParticleSystem(ref _sparks, true);
// Particle systems advance, and with the Callback stop action report stopping, only inside
// Engine.Frame, so this frame is where such a stop reaches the behaviours on the sparks.
Engine.Frame(0.1f);

AutoRecycleAnimation _explosion = UnityObjectPooler.Spawn(_explosionPrefab, new Vector3(3, 0, 0), Quaternion.identity, true);
UnityObjectPool _explosionPool = UnityObjectPooler.GetPool(_explosionPrefab);
_explosion.Play(_explosionPool);
Debug.Log($"Spawned {_explosion.name} at {_explosion.transform.position} from {_explosionPool.name}, playing");

while (_explosion.gameObject.activeSelf == true)
{
    Engine.Frame(0.25f);
}

Debug.Log($"{_explosion.name} ended at {Engine.time:F2}s and is back under {_explosion.transform.parent.name}");

UnitySceneManager.LoadScene("Level");
// Destroys queued while the load raises OnSceneLoadingClearPoolEvent take effect only at the end
// of a frame, so the null check below needs this frame first.
Engine.Frame(0.1f);
Debug.Log($"Loaded scene Level ({SceneManager.sceneCount} scenes), cullable {(_explosionPool == null ? "pool was culled" : "pool survived")}; the next one is {UnityObjectPooler.GetPool(_explosionPrefab).name}");

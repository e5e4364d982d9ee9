/*
 * Exercises the self-recycling animation and particle-system components, and the GameplayVFXHelper
 * spawn and recycle helpers, through UnityObjectPooler. Each test builds its prefabs with Host,
 * spawns clones and advances the engine with Engine.Frame. It then checks each clone's active
 * state, parent and transform. A clone counts as pooled once it is inactive, sits under its pool's
 * transform, or comes back from the next Spawn.
 */
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using UnityEngine;
using Xunit;

namespace LB_ObjectPooling.Tests
{
    public class AutoRecycleTests
    {
        [Fact]
        public void AnimationRecyclesItselfIntoItsPoolOnceItsClipHasEnded()
        {
            AutoRecycleAnimation _prefab = Host.Prefab<AutoRecycleAnimation>("Explosion");
            Animation _animation = _prefab.gameObject.AddComponent<Animation>();
            _animation.clip = new AnimationClip { length = 1 };
            // The Animation and its clip of length 1 are wired into the private m_animation field
            // by name, so renaming that field breaks this test.
            Engine.SetField(_prefab, "m_animation", _animation);
            AutoRecycleAnimation _explosion = UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity);
            _explosion.Play(UnityObjectPooler.GetPool(_prefab));

            // The two Engine.Frame calls of 0.5 add up to the clip length of 1. After the first
            // the clone is still active; after the second it has recycled itself, and the next
            // Spawn hands the same clone back.
            Engine.Frame(0.5f);
            Assert.True(_explosion.gameObject.activeSelf);
            Engine.Frame(0.5f);
            Assert.False(_explosion.gameObject.activeSelf);
            Assert.Same(_explosion, UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity));
        }

        [Fact]
        public void StoppedParticleSystemRecyclesItselfIntoItsPool()
        {
            AutoRecycleParticleSystem _prefab = Host.Effect("Sparks");
            Transform _target = Host.Target("Target", new Vector3());
            AutoRecycleParticleSystem _sparks = UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity, _target);
            // Host.Effect gives the prefab one child, the non-particle visual, so child 0 of the
            // clone is that visual.
            GameObject _visual = _sparks.transform.GetChild(0).gameObject;
            AutoRecycleParticleSystem _recycled = null;
            _sparks.OnBeforeRecycleEvent += _system => _recycled = _system;

            _sparks.Play(true, UnityObjectPooler.GetPool(_prefab));
            Engine.Frame(0.1f);
            Assert.True(_visual.activeSelf);
            Assert.Null(_recycled);

            // Stop hides the visual and detaches the clone from the target at once. The recycle
            // itself, with OnBeforeRecycleEvent carrying the system, only shows after the next
            // frame, when the clone sits under the pool's transform.
            _sparks.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Assert.False(_visual.activeSelf);
            Assert.Null(_sparks.transform.parent);
            Engine.Frame(0.1f);
            Assert.Same(_sparks, _recycled);
            Assert.Same(UnityObjectPooler.GetPool(_prefab).transform, _sparks.transform.parent);
        }

        [Fact]
        public void ParticleSystemStoppedAndThenDisabledRecyclesATenthOfASecondLater()
        {
            AutoRecycleParticleSystem _prefab = Host.Effect("Embers");
            Transform _target = Host.Target("Torch", new Vector3());
            AutoRecycleParticleSystem _embers = UnityObjectPooler.Spawn(_prefab, new Vector3(), Quaternion.identity, _target);
            _embers.Play(true, UnityObjectPooler.GetPool(_prefab));

            // Here the third argument is false and the target is then deactivated. The clone is
            // still under the target after 0.05 and under the pool only after a further 0.1,
            // whereas in the previous test Stop detached it at once.
            _embers.Stop(true, ParticleSystemStopBehavior.StopEmitting, false);
            _target.gameObject.SetActive(false);
            Engine.Frame(0.05f);
            Assert.Same(_target, _embers.transform.parent);
            Engine.Frame(0.1f);
            Assert.Same(UnityObjectPooler.GetPool(_prefab).transform, _embers.transform.parent);
        }

        [Fact]
        public void SpawnParticleSystemPlacesAndPlaysTheEffectWhereAsked()
        {
            AutoRecycleParticleSystem _prefab = Host.Effect("Smoke");
            Transform _target = Host.Target("Chimney", new Vector3(1, 2, 3));
            Transform _parent = new GameObject("Roof").transform;
            Quaternion _rotation = new Quaternion(1, 0, 0, 0);

            // The target's rotation is not identity, so the rotation checks can tell a copied
            // rotation from a default one. Given only the target, the helper parents to it at its
            // pose and plays. Given a position and false, it has no parent and takes that
            // position. Given a rotation and a parent, it keeps the target's position (1, 2, 3)
            // and takes the given rotation and parent.
            AutoRecycleParticleSystem _atTarget = GameplayVFXHelper.SpawnParticleSystem(_prefab, _target);
            AutoRecycleParticleSystem _atPoint = GameplayVFXHelper.SpawnParticleSystem(_prefab, _target, new Vector3(4, 5, 6), false);
            AutoRecycleParticleSystem _rotated = GameplayVFXHelper.SpawnParticleSystem(_prefab, _target, _rotation, _parent);

            Assert.Same(_target, _atTarget.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), _atTarget.transform.position);
            Assert.Equal(_target.rotation, _atTarget.transform.rotation);
            Assert.True(_atTarget.gameObject.GetComponent<ParticleSystem>().isPlaying);
            Assert.Null(_atPoint.transform.parent);
            Assert.Equal(new Vector3(4, 5, 6), _atPoint.transform.position);
            Assert.Same(_parent, _rotated.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), _rotated.transform.position);
            Assert.Equal(_rotation, _rotated.transform.rotation);
        }

        [Fact]
        public void SpawnScaledParticleSystemTakesTheBoundsOrTheAverageOfXAndZ()
        {
            Transform _target = Host.Target("Box", new Vector3());
            Vector3 _v3Size = new Vector3(2, 4, 6);

            // With m_bScaleToEntityBounds set, the local scale is the size itself, (2, 4, 6).
            // Without it, each axis takes the mean of X and Z, (2 + 6) / 2 = 4.
            AutoRecycleParticleSystem _bounded = GameplayVFXHelper.SpawnScaledParticleSystem(Host.Effect("Dust", true), _target, _v3Size);
            AutoRecycleParticleSystem _uniform = GameplayVFXHelper.SpawnScaledParticleSystem(Host.Effect("Mist"), _target, Quaternion.identity, _v3Size);

            Assert.Equal(_v3Size, _bounded.transform.localScale);
            Assert.Equal(new Vector3(4, 4, 4), _uniform.transform.localScale);
        }

        [Fact]
        public void RecycleParticleSystemStopsTheEffectAndNullsTheReference()
        {
            AutoRecycleParticleSystem _prefab = Host.Effect("Flash");
            Transform _target = Host.Target("Lens", new Vector3());
            AutoRecycleParticleSystem _emitting = GameplayVFXHelper.SpawnParticleSystem(_prefab, _target);
            AutoRecycleParticleSystem _cleared = GameplayVFXHelper.SpawnParticleSystem(_prefab, _target);
            AutoRecycleParticleSystem _refEmitting = _emitting;
            AutoRecycleParticleSystem _refCleared = _cleared;
            AutoRecycleParticleSystem _none = null;

            // Each call nulls the reference, and a null reference is accepted. With only true, the
            // clone is detached at once yet still playing. With true and false, it stays under the
            // target and stops playing. Either way it is inactive after the next 0.1 frame.
            GameplayVFXHelper.RecycleParticleSystem(ref _refEmitting, true);
            GameplayVFXHelper.RecycleParticleSystem(ref _refCleared, true, false);
            GameplayVFXHelper.RecycleParticleSystem(ref _none);

            Assert.Null(_refEmitting);
            Assert.Null(_refCleared);
            Assert.Null(_emitting.transform.parent);
            Assert.True(_emitting.gameObject.GetComponent<ParticleSystem>().isPlaying);
            Assert.Same(_target, _cleared.transform.parent);
            Assert.False(_cleared.gameObject.GetComponent<ParticleSystem>().isPlaying);

            Engine.Frame(0.1f);
            Assert.False(_emitting.gameObject.activeSelf);
            Assert.False(_cleared.gameObject.activeSelf);
        }
    }
}

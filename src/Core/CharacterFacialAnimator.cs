/*
 * Drives facial blend-shape weights on child skinned meshes: a timed blink, and a looping mouth
 * movement while talking. Configure stores the Animator, seeds the blink timing from an integer
 * and caches every renderer with shapes whose names start with "Expr_". It also records whether
 * the controller has a bool "Talking" parameter. Each frame, Update computes the blink and mouth
 * weights and writes them through SetShape to every cached renderer that has the named shape.
 * SetTalking switches the mouth loop on or off and mirrors the flag to the Animator when that
 * parameter exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>Drives authored facial shape keys without reaching into character logic.</summary>
    [DisallowMultipleComponent]
    public sealed class CharacterFacialAnimator : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so the parameter check in Configure and SetBool in SetTalking compare
        /// integers rather than strings.
        /// </summary>
        private static readonly int TalkingParameter = Animator.StringToHash("Talking");
        private sealed class Target
        {
            public SkinnedMeshRenderer Renderer;
            /// <summary>
            /// Maps a shape name with any dotted prefix removed to its blend-shape index on that
            /// renderer's mesh.
            /// </summary>
            public readonly Dictionary<string, int> Shapes = new Dictionary<string, int>();
        }
        private readonly List<Target> _targets = new List<Target>();
        private Animator _animator;
        private bool _hasTalkingParameter;
        private bool _talking;
        private float _nextBlink;
        /// <summary>
        /// Negative means no blink in progress; zero or more is the elapsed time of the current
        /// blink.
        /// </summary>
        private float _blinkTime = -1f;
        private float _talkPhase;
        private float _seedPhase;

        public void Configure(int seed, Animator animator)
        {
            _animator = animator;
            // Folds the seed into [0,1) so characters blink out of step: seed 3 gives 3 × .6180339
            // = 1.854, which repeats to .854.
            _seedPhase = Mathf.Repeat(Mathf.Abs(seed) * .6180339f, 1f);
            CacheTargets();
            ScheduleBlink();
            if (_animator != null && _animator.runtimeAnimatorController != null)
                foreach (var parameter in _animator.parameters)
                    if (parameter.nameHash == TalkingParameter && parameter.type == AnimatorControllerParameterType.Bool)
                    { _hasTalkingParameter = true; break; }
        }

        public void SetTalking(bool talking)
        {
            _talking = talking;
            if (_hasTalkingParameter) _animator.SetBool(TalkingParameter, talking);
            if (!talking) SetShape("Expr_MouthOpen", 0f);
        }

        /// <summary>
        /// Fills the cache and blink schedule only if Configure has not already done so.
        /// </summary>
        private void Awake() { if (_targets.Count == 0) CacheTargets(); if (_nextBlink <= 0f) ScheduleBlink(); }
        private void Update()
        {
            var blink = 0f;
            if (_blinkTime < 0f && Time.time >= _nextBlink) _blinkTime = 0f;
            if (_blinkTime >= 0f)
            {
                _blinkTime += Time.deltaTime;
                // Rises from 0 to 100 and back over 0.16 s, peaking at 0.08 s.
                blink = Mathf.Sin(Mathf.Clamp01(_blinkTime / .16f) * Mathf.PI) * 100f;
                if (_blinkTime >= .16f) { _blinkTime = -1f; ScheduleBlink(); }
            }
            SetShape("Expr_BlinkL", blink);
            SetShape("Expr_BlinkR", blink);
            if (!_talking) return;
            _talkPhase += Time.deltaTime * 11.5f;
            // Oscillates between 12 and 36.
            var speaking = 12f + (Mathf.Sin(_talkPhase) * .5f + .5f) * 24f;
            SetShape("Expr_MouthOpen", speaking);
            // Only written while talking.
            SetShape("Expr_Smile", 7f);
        }

        private void CacheTargets()
        {
            _targets.Clear();
            foreach (var renderer in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                var mesh = renderer.sharedMesh;
                if (mesh == null || mesh.blendShapeCount == 0) continue;
                var target = new Target { Renderer = renderer };
                for (var i = 0; i < mesh.blendShapeCount; i++)
                {
                    var name = mesh.GetBlendShapeName(i);
                    var dot = name.LastIndexOf('.');
                    // "Head.Expr_Smile" becomes "Expr_Smile"; when two shapes reduce to the same
                    // name, the later index wins.
                    if (dot >= 0) name = name[(dot + 1)..];
                    if (name.StartsWith("Expr_")) target.Shapes[name] = i;
                }
                if (target.Shapes.Count > 0) _targets.Add(target);
            }
        }

        private void SetShape(string shape, float weight)
        {
            foreach (var target in _targets)
                if (target.Renderer != null && target.Shapes.TryGetValue(shape, out var index))
                    target.Renderer.SetBlendShapeWeight(index, weight);
        }

        private void ScheduleBlink()
        {
            // From a phase of .854 the step gives 1.236, which wraps to .236. The next blink then
            // comes 2.2 + 2.9 × .236 ≈ 2.88 s later.
            _seedPhase = Mathf.Repeat(_seedPhase + .381966f, 1f);
            _nextBlink = Time.time + Mathf.Lerp(2.2f, 5.1f, _seedPhase);
        }
    }
}

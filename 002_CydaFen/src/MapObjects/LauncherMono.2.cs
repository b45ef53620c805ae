/*
 * A kicker that animates its body through each cycle. After firing it springs back to rest, then
 * in the last second it draws back, then it throws forward and kicks what sits above it. Pose
 * turns the time in the cycle into an offset along local up and a 0–1 charge; Update tints by the
 * charge, and FixedUpdate moves the body and kicks.
 */
using UnityEngine;

namespace CydaFen.MapObjects
{
    // A kicker that draws back before it fires.
    public class LauncherMono : KickerMono
    {
        private static readonly Color Idle = new Color(0.85f, 0.15f, 0.15f);
        private static readonly Color Charged = new Color(1f, 0.85f, 0.3f);

        private const float ChargeTime = 1f;
        private const float FireTime = 0.12f;
        private const float ReturnTime = 0.4f;
        private const float PullBack = 0.8f;
        private const float Throw = 1.2f;

        private Vector3 _restLocal;
        private SpriteRenderer _renderer;

        protected override void Start()
        {
            base.Start();
            _restLocal = transform.localPosition;
            _renderer = GetComponent<SpriteRenderer>();
            _renderer.color = Idle;
        }

        (float offset, float charge) Pose(float t)
        {
            // If Cycle were 3, firing would run from 2.88 to 3, charging from 1.88 to 2.88 and the
            // return from 0 to 0.4, with rest between.
            var fire = Cycle - FireTime;
            var charge = fire - ChargeTime;

            if (t >= fire)
                return (Mathf.Lerp(-PullBack, Throw, (t - fire) / FireTime), 1f);

            if (t >= charge)
            {
                // Pullback eases in quadratically: halfway through the charge it is a quarter of
                // PullBack.
                var p = (t - charge) / ChargeTime;
                return (-PullBack * p * p, p);
            }

            if (t < ReturnTime)
                return (Mathf.Lerp(Throw, 0f, t / ReturnTime), 0f);

            return (0f, 0f);
        }

        protected override void Update()
        {
            base.Update();
            _renderer.color = Color.Lerp(Idle, Charged, Pose(CycleTime).charge);
        }

        private void FixedUpdate()
        {
            if (!Running || Body == null) return;

            var up = (Vector2)transform.up;
            var cycle = CycleTime;
            // Rest is recomputed in world space each step so that a moving parent carries the
            // launcher along.
            var rest = (Vector2)(transform.parent != null ? transform.parent.TransformPoint(_restLocal) : _restLocal);

            Body.MovePosition(rest + up * Pose(cycle).offset);

            if (cycle >= Cycle - FireTime)
            {
                // The kick box spans almost the launcher's width and sits just above its top face;
                // it is checked every physics step of the fire window.
                var halfSize = new Vector2(Mathf.Abs(transform.lossyScale.x) * 0.95f, 3f);
                var center = rest + up * (Mathf.Abs(transform.lossyScale.y) / 2f + 1.5f);
                KickOnce(center, halfSize, transform.eulerAngles.z, up, _ => power);
            }
        }
    }
}

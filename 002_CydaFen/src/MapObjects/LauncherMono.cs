/*
 * Animates a launcher over the base kicker's cycle and applies its kick. Pose maps cycle time to
 * an offset along local up and a tint fraction, and Update tints the skin from that fraction.
 * FixedUpdate moves the body to match the pose and, during the snap, kicks a box in front of the
 * launcher.
 */
using UnityEngine;

namespace CydaFen.MapObjects
{
    // A kicker that pulls back while its tint goes from red to amber, then snaps forward and launches
    // whatever sits in front of it, easing back to rest afterwards.
    public class LauncherMono : KickerMono
    {
        // The last FireTime before the cycle wraps is the snap, the ChargeTime before it the windup.
        private const float ChargeTime = 1f;  // coil before the strike
        private const float FireTime = 0.12f; // snap
        private const float ReturnTime = 0.4f; // relax
        private const float PullBack = 0.8f;  // how far it pulls back during windup
        private const float Throw = 1.2f;     // how far it lunges out during the snap

        private static readonly Color Idle = new Color(0.85f, 0.15f, 0.15f);
        private static readonly Color Charged = new Color(1f, 0.85f, 0.3f);

        private Vector3 _restLocal;

        protected override void Start()
        {
            base.Start();
            // The rest position is captured once, in parent space, and all later motion is an
            // offset from it.
            _restLocal = transform.localPosition;
            Skin.color = Idle;
        }

        // (local up offset from rest, tint progress) for the charge-snap-relax cycle.
        private (float throwAmount, float glow) Pose(float t)
        {
            // The checks run from the end of the cycle backwards, so the snap takes priority over
            // the windup. With a Cycle of 3, the snap spans 2.88–3 and the windup 1.88–2.88; t =
            // 2.38 pulls back 0.8 × 0.5² = 0.2 with glow 0.5, and t = 0.2 is still returning, 0.6
            // ahead.
            float charge = Cycle - FireTime;
            float windup = charge - ChargeTime;
            if (t >= charge) return (Mathf.Lerp(-PullBack, Throw, (t - charge) / FireTime), 1f);
            if (t >= windup) { float w = (t - windup) / ChargeTime; return (-PullBack * w * w, w); }
            if (t < ReturnTime) return (Mathf.Lerp(Throw, 0f, t / ReturnTime), 0f);
            return (0f, 0f);
        }

        protected override void Update()
        {
            base.Update();
            Skin.color = Color.Lerp(Idle, Charged, Pose(CycleTime).glow);
        }

        private void FixedUpdate()
        {
            if (!Running || Body == null) return;
            var dir = (Vector2)transform.up;
            float t = CycleTime;
            var pose = Pose(t);
            // world-space rest position, so the motion is correct under a moving parent
            var pos = (Vector2)(transform.parent != null ? transform.parent.TransformPoint(_restLocal) : _restLocal);
            Body.MovePosition(pos + dir * pose.throwAmount);

            // The kick is requested on every physics step of the snap window. Its box starts 1.5
            // beyond the front face, is 95% of the launcher's width by 3 units deep, and pushes
            // along up with the configured power for any target.
            if (t >= Cycle - FireTime)
                KickOnce(pos + dir * (Mathf.Abs(transform.lossyScale.y) / 2f + 1.5f),
                    new Vector2(Mathf.Abs(transform.lossyScale.x) * 0.95f, 3f), transform.eulerAngles.z, dir,
                    _ => power);
        }
    }
}

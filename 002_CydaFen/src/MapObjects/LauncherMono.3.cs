using UnityEngine;

namespace CydaFen.MapObjects
{
    /// <summary>
    /// A catapult arm. Charges up over one second, then hurls its paddle upwards once every cycle.
    /// </summary>
    public class LauncherMono : KickerMono
    {
        private const float ChargeTime = 1.0f;
        private const float FireTime = 0.12f;
        private const float ReturnTime = 0.4f;
        private const float PullBack = 0.8f;
        private const float Throw = 1.2f;

        private static readonly Color Idle = new(0.85f, 0.15f, 0.15f);
        private static readonly Color Charged = new(1.00f, 0.85f, 0.30f);

        private Vector2 _rest;
        private SpriteRenderer _renderer;

        protected override void Start()
        {
            base.Start();
            _rest = transform.position;
            _renderer = GetComponent<SpriteRenderer>();
            _renderer.color = Idle;
        }

        /// <summary>
        /// The arm's lift, and how charged it is, at a moment in the cycle.
        /// Lift is in arm lengths: negative is the arm pulled back.
        /// </summary>
        private (float Lift, float Charge) Pose(float t)
        {
            // The throw occupies the last FireTime of the cycle and the charge the second before
            // it; with a cycle shorter than 1.12 s, chargeAt falls below zero and the return phase
            // is cut short.
            float fireAt = Cycle - FireTime;
            float chargeAt = fireAt - ChargeTime;

            if (t >= fireAt)
                return (Mathf.Lerp(-PullBack, Throw, (t - fireAt) / FireTime), 1.0f);

            // The pull-back grows with the square of progress: halfway through the charge the arm
            // is back 0.8 × 0.25 = 0.2 arm lengths.
            if (t >= chargeAt)
            {
                float p = (t - chargeAt) / ChargeTime;
                return (-PullBack * p * p, p);
            }

            // Right after the wrap, the arm glides from full throw back to rest over ReturnTime.
            if (t < ReturnTime)
                return (Mathf.Lerp(Throw, 0.0f, t / ReturnTime), 0.0f);

            return (0.0f, 0.0f);
        }

        protected override void Update()
        {
            base.Update();
            _renderer.color = Color.Lerp(Idle, Charged, Pose(CycleTime).Charge);
        }

        private void FixedUpdate()
        {
            if (!Running || Body == null)
                return;

            // Lift is applied along the arm's own up axis, so a rotated launcher pulls back and
            // throws along its facing.
            Vector2 lever = transform.up;
            float t = CycleTime;

            // MovePosition both drives the arm and lets it carry the players standing on it.
            Body.MovePosition(_rest + lever * Pose(t).Lift);

            // Players are kicked only during the throw window, the same window in which Pose
            // sweeps the arm upward.
            if (t >= Cycle - FireTime)
            {
                // The paddle is the arm's tip, sweeping exactly the way the block moves.
                Vector2 normal = (Vector2)transform.up;
                // The paddle is slightly narrower than the arm and reaches 3 units past its top
                // face, so its centre sits 1.5 units beyond that face.
                Vector2 paddle = new(Mathf.Abs(transform.lossyScale.x) * 0.95f, 3.0f);
                Vector2 center = (Vector2)transform.position + normal * (Mathf.Abs(transform.lossyScale.y) / 2.0f + 1.5f);

                KickOnce(center, paddle, transform.eulerAngles.z, normal, _ => power);
            }
        }
    }
}

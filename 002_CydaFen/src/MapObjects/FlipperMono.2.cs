using UnityEngine;

namespace CydaFen.MapObjects
{
    public class FlipperMono : KickerMono
    {
        public float flipAngle = 55f;

        /// <summary>
        /// Swing timings in seconds. The upswing, hold and return use the last 0.7 s of each cycle.
        /// </summary>
        private const float UpTime = 0.1f;
        private const float HoldTime = 0.35f;
        private const float DownTime = 0.25f;

        /// <summary>
        /// Captured in Start, so a rotation made after Start is not taken as the rest angle.
        /// </summary>
        private float _restAngle;

        protected override void Start()
        {
            base.Start();
            _restAngle = transform.eulerAngles.z;
            GetComponent<SpriteRenderer>().color = new Color(0.95f, 0.95f, 0.95f);
        }

        /// <summary>
        /// Returns how far the flipper is raised, from 0 at rest to 1 fully up. With a 3 s cycle it
        /// rests until 2.3 s, rises linearly to 2.4 s, holds until 2.75 s and eases back down by 3
        /// s. A cycle under 0.7 s rises at its start and holds for less.
        /// </summary>
        private float Raise(float t)
        {
            float up = Mathf.Max(0f, Cycle - UpTime - HoldTime - DownTime);
            float hold = Cycle - up - UpTime - DownTime;
            if (t < up) return 0f;
            t -= up;
            if (t < UpTime) return t / UpTime;
            if (t < UpTime + hold) return 1f;
            return 1f - Mathf.SmoothStep(0f, 1f, (t - UpTime - hold) / DownTime);
        }

        private void FixedUpdate()
        {
            if (!Running || Body == null) return;

            float t = CycleTime;

            // Kinematic bodies interpolate between fixed-updates, so the swing moves
            // the body rather than the transform to stay in step with the rendered turn.
            Body.MoveRotation(_restAngle + flipAngle * Raise(t));

            // One sweep over the whole upswing: anything it passes over is kicked, exactly
            // once per turn.
            float startT = Mathf.Max(0f, Cycle - UpTime - HoldTime - DownTime);
            bool upswing = t >= startT && t < startT + UpTime;
            if (upswing)
            {
                // Uses world scale because the sprite is one unit, so scale is the flipper's size
                // in units.
                float length = Mathf.Abs(transform.lossyScale.x);
                float thick = Mathf.Abs(transform.lossyScale.y);
                var along = (Vector2)(Quaternion.Euler(0f, 0f, _restAngle) * Vector3.right);
                // A negative flip angle swings the other way, so the kick side flips with it.
                var outward = (Vector2)(Quaternion.Euler(0f, 0f, _restAngle) * Vector3.up * Mathf.Sign(flipAngle));
                Vector2 pivot = transform.position;

                // The sweep covers the flipper and a unit beyond each face: the pivot end
                // is the fulcrum, the tip end kicks hardest.
                var center = pivot + along * (length / 2f) + outward * (thick / 2f + 1f);
                // Adds half a unit of lift so even a flat kick throws upward.
                var direction = (outward + Vector2.up * 0.5f).normalized;

                // Speed grows from 40% of power at the pivot to full power at the tip, clamped
                // outside that span.
                KickOnce(center, new Vector2(length, thick + 2f), _restAngle, direction,
                    p => power * Mathf.Lerp(0.4f, 1f, Mathf.Clamp01(Vector2.Dot(p - pivot, along) / length)));
            }
        }

    }
}

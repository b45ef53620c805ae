/*
 * Rotates the kinematic arm on every physics step according to the time within the shared cycle.
 * While the arm is rising, it asks KickOnce to launch what lies in a box over the arm's rest
 * position.
 */
using Photon.Pun;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // Snaps up by the flip angle at the end of each cycle, holds, and eases back
    // down, kicking whatever is on top during the swing up.
    public class FlipperMono : KickerMono
    {
        public float flipAngle = FlipAngleProperty.Default;

        private float _restAngle;

        private const float UpTime = 0.10f;
        private const float HoldTime = 0.35f;
        private const float DownTime = 0.25f;

        protected override Sprite SkinSprite => Visuals.SquareLeftPivot;

        protected override void Start()
        {
            base.Start();
            // The rotation at Start becomes the rest pose, and every later angle is added to it.
            _restAngle = transform.eulerAngles.z;
            Skin.color = new Color(0.95f, 0.95f, 0.95f);
        }

        // 0 = down, 1 = up
        private float Raise(float t)
        {
            // The swing takes the last 0.7 s of each cycle. With a 3 s cycle, the arm rests until
            // 2.3 s, rises linearly until 2.4 s, holds until 2.75 s and eases down by 3 s. A cycle
            // under 0.7 s rises at its start and holds for less.
            float timeUp = Mathf.Max(0f, Cycle - UpTime - HoldTime - DownTime);
            float holdTime = Cycle - timeUp - UpTime - DownTime;
            if (t < timeUp)
            {
                return 0f;
            }

            t -= timeUp;
            if (t < UpTime)
            {
                return t / UpTime;
            }

            return t < UpTime + holdTime
                ? 1f
                : 1f - Mathf.SmoothStep(0f, 1f, (t - UpTime - holdTime) / DownTime);
        }

        private void FixedUpdate()
        {
            if (!Running || Body == null)
            {
                return;
            }

            float t = CycleTime;
            Body.MoveRotation(_restAngle + flipAngle * Raise(t));

            float timeUp = Mathf.Max(0f, Cycle - UpTime - HoldTime - DownTime);
            if (t >= timeUp && t < timeUp + UpTime)
            {
                float length = Mathf.Abs(transform.lossyScale.x);
                float thickness = Mathf.Abs(transform.lossyScale.y);
                Vector2 along = Quaternion.Euler(0f, 0f, _restAngle) * Vector2.right;
                // The sign of flipAngle picks which side of the arm is kicked, the same side it
                // swings towards.
                Vector2 normal = Quaternion.Euler(0f, 0f, _restAngle) * Vector2.up * Mathf.Sign(flipAngle);
                Vector2 pivot = transform.position;

                // a band above the arm: catches players and rigidbodies resting on or
                // falling onto it; the kick grows towards the tip
                Vector2 center = pivot + along * length / 2f + normal * (thickness / 2f + 1f);
                // The box follows the rest angle, not the current one, and reaches from the arm's
                // centre line to thickness + 2 above it.
                Vector2 direction = (normal + Vector2.up * 0.5f).normalized;
                // Speed runs from 0.4 × power at the pivot to full power at the tip. With power
                // 35, a point halfway along gets 35 × 0.7 = 24.5.
                KickOnce(center, new Vector2(length, thickness + 2f), _restAngle, direction,
                    p => power * (0.4f + 0.6f * Mathf.Clamp01(Vector2.Dot(p - pivot, along) / length)));
            }
        }
    }
}

/*
 * Stand-in for the Unity engine's Transform (UnityEngine) in 2D: a hierarchy of local positions,
 * rotations about z and scales, with world values, sibling order and TransformPoint.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        /// <summary>
        /// Rotations compose by adding angles about z only, whereas Unity's Transform keeps full 3D
        /// rotations.
        /// </summary>
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = new Quaternion(_parent == null ? value.angle : value.angle - _parent.rotation.angle);
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = new Quaternion(-rotation.angle) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, scale.z != 0f ? local.z / scale.z : local.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (_parent != null)
            {
                _parent.children.Remove(this);
            }
            else
            {
                EngineLoop.roots.Remove(gameObject);
            }

            _parent = newParent;
            if (_parent != null)
            {
                _parent.children.Add(this);
            }
            else
            {
                EngineLoop.roots.Add(gameObject);
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent != null ? _parent.lossyScale : Vector3.one;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }

            gameObject.Activate();
        }

        public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : EngineLoop.roots.IndexOf(gameObject);
    }
}

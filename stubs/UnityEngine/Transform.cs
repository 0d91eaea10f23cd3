// Stand-in for the Unity engine's Transform and RectTransform: a parent/child hierarchy with local
// position, Euler rotation and scale; world values are composed through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Models a tree of nodes whose world position, rotation and scale come from each node's local
    /// values composed through its parents, with reparenting able to keep world values. Scale is
    /// composed per axis, so under rotated, non-uniformly scaled parents the results differ from
    /// Unity's full matrices, which can skew.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Vector3 _localEuler;
        internal Vector3 _localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localEuler; set => _localEuler = Quaternion.Euler(value).eulerAngles; }
        public Quaternion localRotation { get => Quaternion.Euler(_localEuler); set => _localEuler = value.eulerAngles; }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        internal Matrix3 WorldRotation => _parent == null ? Matrix3.FromEuler(_localEuler) : _parent.WorldRotation * Matrix3.FromEuler(_localEuler);

        public Quaternion rotation
        {
            get => Quaternion.Euler(WorldRotation.ToEuler());
            set
            {
                var world = Matrix3.FromEuler(value.eulerAngles);
                _localEuler = Quaternion.Euler((_parent == null ? world : _parent.WorldRotation.Transposed() * world).ToEuler()).eulerAngles;
            }
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 point) => position + WorldRotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = WorldRotation.Transposed() * (point - position);
            var scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (_parent == newParent) return;
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            Vector3 worldEuler = rotation.eulerAngles;
            bool wasActive = gameObject.activeInHierarchy;

            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = Quaternion.Euler(worldEuler);
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                _localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }

            if (wasActive != gameObject.activeInHierarchy) Engine.Refresh(gameObject);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Transform Find(string path)
        {
            Transform node = this;
            foreach (var part in path.Split('/'))
            {
                node = node._children.Find(child => child.gameObject.name == part);
                if (node == null) return null;
            }
            return node;
        }

        public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();
    }

    // UI transform; positions of UI objects are screen pixels in this game's overlay canvas.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// Always centred and sized by sizeDelta, unlike Unity, where rect follows the pivot and
        /// anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y);

        public Vector2 anchoredPosition
        {
            // Equal to localPosition here, unlike Unity, which measures it from the anchors.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}

// Stand-in for the Unity engine: Renderer, LineRenderer, Collider2D and BoxCollider2D. Nothing is drawn or
// simulated: a renderer keeps its settings (a line keeps its points for the host to show), and a 2D
// collider's bounds are its object's rect in world space.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] internal Material m_Material;
        [SerializeField] internal int m_SortingOrder;

        public Material material { get => m_Material; set => m_Material = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] internal Vector3[] m_Positions = new Vector3[0];
        [SerializeField] internal float m_StartWidth = 1f, m_EndWidth = 1f;
        [SerializeField] internal int m_NumCapVertices, m_NumCornerVertices;

        /// <summary>Growing or shrinking keeps the points already set; new ones are zero.</summary>
        public int positionCount
        {
            get => m_Positions.Length;
            set { var p = m_Positions; Array.Resize(ref p, Math.Max(0, value)); m_Positions = p; }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds!"); return; }
            m_Positions[index] = position;
        }
        /// <summary>A point of the line (the host reads the line through positionCount and this).</summary>
        public Vector3 GetPosition(int index) => m_Positions[index];
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public int numCapVertices { get => m_NumCapVertices; set => m_NumCapVertices = value; }
        public int numCornerVertices { get => m_NumCornerVertices; set => m_NumCornerVertices = value; }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>The object's rect (RectTransform size and pivot) in world space, scaled; no depth.</summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                if (t == null) return new Bounds(Vector3.zero, Vector3.zero);
                var r = t is RectTransform rt ? rt.rect : new Rect(-0.5f, -0.5f, 1f, 1f);
                var s = t.lossyScale;
                var center = t.TransformPoint(new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f));
                return new Bounds(center, new Vector3(Math.Abs(r.width * s.x), Math.Abs(r.height * s.y), 0f));
            }
        }
    }

    public sealed class BoxCollider2D : Collider2D { }
}

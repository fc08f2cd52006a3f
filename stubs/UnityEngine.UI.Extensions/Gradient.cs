// Stand-in for the UI Extensions package: Gradient blends the vertex colours of its Graphic from Vertex1 to Vertex2.
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public class Gradient : BaseMeshEffect
    {
        [SerializeField] private Color m_Vertex1 = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private Color m_Vertex2 = new Color(0f, 0f, 0f, 1f);

        public Color Vertex1
        {
            get { return m_Vertex1; }
            set { m_Vertex1 = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public Color Vertex2
        {
            get { return m_Vertex2; }
            set { m_Vertex2 = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        // From Vertex1 at the top to Vertex2 at the bottom, each tinting the vertex's own colour.
        public override void ModifyMesh(VertexHelper vh)
        {
            int count = vh.currentVertCount;
            if (!IsActive() || count == 0)
            {
                return;
            }
            UIVertex v = default(UIVertex);
            float minY = float.MaxValue, maxY = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                minY = Mathf.Min(minY, v.position.y);
                maxY = Mathf.Max(maxY, v.position.y);
            }
            float h = maxY - minY;
            for (int i = 0; i < count; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                float t = h > 0f ? (maxY - v.position.y) / h : 0f;
                Color c = Color.Lerp(m_Vertex1, m_Vertex2, t);
                Color original = v.color;
                v.color = new Color(c.r * original.r, c.g * original.g, c.b * original.b, c.a * original.a);
                vh.SetUIVertex(v, i);
            }
        }
    }
}

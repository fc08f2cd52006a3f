/*
 * Draws a batch of square cells, one sprite quad centred on each given position, as a single
 * maskable UI mesh. Configure reads the sprite's outer UVs, SetData supplies the centres and cell
 * size and marks the mesh dirty, and OnPopulateMesh rebuilds the quads from them on the next
 * canvas update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ConsolidatedTrackHandleCellsView : MaskableGraphic
    {
        [SerializeField]
        protected Sprite sprite;

        /// <summary>
        /// Stays zero until Configure runs, so every vertex samples the same texel until then.
        /// </summary>
        protected Vector4 spriteUVs = Vector4.zero;

        /// <summary>
        /// Reused on every rebuild and cleared at its start, so these lists are not reallocated per
        /// mesh pass.
        /// </summary>
        private List<UIVertex> vertexBuffer = new List<UIVertex>();
        private List<int> indexBuffer = new List<int>();

        List<Vector2> positions = new List<Vector2>();
        float cellSize;

        public virtual void Configure()
        {
            spriteUVs = UnityEngine.Sprites.DataUtility.GetOuterUV(sprite);
        }

        public void SetData(List<Vector2> positions, float cellSize)
        {
            // The caller's list itself is kept, not copied, so later changes to it appear at the
            // next rebuild.
            this.positions = positions;
            this.cellSize = cellSize;

            SetDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            this.SetVerticesDirty();
            this.SetMaterialDirty();
        }

        public void SetDirty()
        {
            this.SetVerticesDirty();
            this.SetMaterialDirty();
        }

        public override Texture mainTexture
        {
            get
            {
                // Without a sprite or texture the quads fall back to the built-in white texture,
                // tinted by color.
                return sprite == null || sprite.texture == null ? s_WhiteTexture : sprite.texture;
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            vertexBuffer.Clear();
            indexBuffer.Clear();

            float width = rectTransform.rect.width;
            float height = rectTransform.rect.height;

            // Positions are measured from the rect's bottom-left corner: with pivot (0.5, 0.5) and
            // a 200 x 100 rect the offset is (-100, -50), so position (100, 50) lands on the
            // pivot.
            Vector2 offset = new Vector2(0, 0) - this.rectTransform.pivot;
            offset.x *= width;
            offset.y *= height;

            for (int i = 0; i < positions.Count; i++)
            {
                var position = offset + positions[i];
                // Each cell spans cellSize around its centre: cellSize 10 at (0, 0) gives corners
                // (-5, -5) and (5, 5).
                DrawQuad(vertexBuffer, indexBuffer, this.color, new Vector2(position.x - cellSize/2, position.y - cellSize / 2),
                    new Vector2(position.x + cellSize / 2, position.y + cellSize / 2), spriteUVs);
            }

            vh.AddUIVertexStream(vertexBuffer, indexBuffer);
        }

        private void DrawQuad(List<UIVertex> vertices, List<int> indices, Color quadColor, Vector2 corner1, Vector2 corner2, Vector4 uv)
        {
            var quadVertices = new UIVertex[4];
            var quadIndices = new int[6];

            // Indexes are offset by the vertices already in the list so each quad's triangles
            // point at its own four corners: the third quad starts at 8 and uses 8, 10, 9 and 11,
            // 10, 8.
            int initialCount = vertices.Count;


            // Corners run bottom-left, bottom-right, top-right, top-left, with UV x/y for the
            // lower-left and z/w for the upper-right.
            quadVertices[0].position = corner1;
            quadVertices[0].uv0 = new Vector2(uv.x, uv.y);
            quadVertices[1].position = new Vector2(corner2.x, corner1.y);
            quadVertices[1].uv0 = new Vector2(uv.z, uv.y);
            quadVertices[2].position = corner2;
            quadVertices[2].uv0 = new Vector2(uv.z, uv.w);
            quadVertices[3].position = new Vector2(corner1.x, corner2.y);
            quadVertices[3].uv0 = new Vector2(uv.x, uv.w);

            quadVertices[0].color = quadVertices[1].color = quadVertices[2].color = quadVertices[3].color = quadColor;

            quadIndices[0] = initialCount + 0;
            quadIndices[1] = initialCount + 2;
            quadIndices[2] = initialCount + 1;
            quadIndices[3] = initialCount + 3;
            quadIndices[4] = initialCount + 2;
            quadIndices[5] = initialCount + 0;

            vertices.AddRange(quadVertices);
            indices.AddRange(quadIndices);
        }
    }
}

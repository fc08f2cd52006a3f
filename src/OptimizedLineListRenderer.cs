/*
 * Draws a list of points as separate straight segments of fixed thickness on a UI canvas, taking
 * them from consecutive point pairs and building each as a textured quad. SetData stores the
 * points and marks the graphic dirty, and on the next rebuild OnPopulateMesh turns each pair into
 * four vertices and two triangles. Configure reads the sprite's outer UVs and should run before
 * drawing, or the UVs stay zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class OptimizedLineListRenderer : MaskableGraphic
{
    [SerializeField]
    private Sprite sprite;
    [SerializeField]
    private float thickness;

    /// <summary>
    /// Outer UV rect of the sprite as (xMin, yMin, xMax, yMax), mapped onto the four corners of
    /// every quad.
    /// </summary>
    private Vector4 spriteUVs = Vector4.zero;
    private List<UIVertex> vertexBuffer = new List<UIVertex>();
    private List<int> indexBuffer = new List<int>();

    public virtual void Configure()
    {
        spriteUVs = DataUtility.GetOuterUV(sprite);
    }

    private List<Vector2> linePoints = new List<Vector2>();

    public void SetData(List<Vector2> linePoints)
    {
        // Keeps the caller's list itself, so later changes to it show on the next rebuild.
        this.linePoints = linePoints;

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

    // Texture used to draw the lines, by default is a white square.
    public override Texture mainTexture
    {
        get
        {
            return
                sprite == null || sprite.texture == null ? s_WhiteTexture : sprite.texture;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Clear the mesh.
        vh.Clear();
        vertexBuffer.Clear();
        indexBuffer.Clear();

        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // Points are measured from the rect's lower-left corner, and this offset moves them into
        // pivot space; pivot (0.5, 0.5) on a 100 by 40 rect gives (-50, -20).
        Vector2 offset = new Vector2(0f, 0f) - rectTransform.pivot;
        offset.x *= width;
        offset.y *= height;

        // An empty or odd-length list draws nothing, since points are consumed in pairs.
        if (linePoints.Count == 0 || linePoints.Count % 2 != 0)
        {
            return;
        }

        for (int x = 0; x < linePoints.Count; x += 2)
        {

            var start = offset + linePoints[x];
            var end = offset + linePoints[x + 1];
            DrawSegment(start, end);

        }

        vh.AddUIVertexStream(vertexBuffer, indexBuffer);
    }

    /// <summary>
    /// Offsets both ends by half the thickness along the segment's perpendicular; thickness 4 from
    /// (0, 0) to (10, 0) gives corners at y -2 and 2. A zero-length segment has no normal and
    /// yields a flat quad.
    /// </summary>
    private void DrawSegment(Vector2 p1, Vector2 p2)
    {
        var v = new Vector2(p1.y - p2.y, p2.x - p1.x);
        var normal = v.normalized * thickness / 2f;

        var v1 = p1 - normal;
        var v2 = p1 + normal;
        var v3 = p2 + normal;
        var v4 = p2 - normal;

        var vert1 = new UIVertex();
        vert1.position = v1;
        vert1.uv0 = new Vector2(this.spriteUVs.x, this.spriteUVs.y);

        var vert2 = new UIVertex();
        vert2.position = v2;
        vert2.uv0 = new Vector2(this.spriteUVs.z, this.spriteUVs.y);

        var vert3 = new UIVertex();
        vert3.position = v3;
        vert3.uv0 = new Vector2(this.spriteUVs.z, this.spriteUVs.w);

        var vert4 = new UIVertex();
        vert4.position = v4;
        vert4.uv0 = new Vector2(this.spriteUVs.x, this.spriteUVs.w);

        vert1.color = vert2.color = vert3.color = vert4.color = this.color;

        int index = vertexBuffer.Count;

        vertexBuffer.Add(vert1);
        vertexBuffer.Add(vert2);
        vertexBuffer.Add(vert3);
        vertexBuffer.Add(vert4);

        // Two triangles, (0, 2, 1) and (3, 2, 0), counted from this quad's first vertex; index
        // skips the vertices already in the buffer.
        indexBuffer.Add(index);
        indexBuffer.Add(index + 2);
        indexBuffer.Add(index + 1);
        indexBuffer.Add(index + 3);
        indexBuffer.Add(index + 2);
        indexBuffer.Add(index);
    }
}

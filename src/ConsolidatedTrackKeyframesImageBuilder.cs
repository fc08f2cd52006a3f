/*
 * Builds one UI mesh holding a square quad for each non-null keyframe its parent view hands it.
 * Configure stores the parent view and caches sprite UVs. OnPopulateMesh then asks the parent for
 * this builder's keyframe slice and selection flags, and places each quad by frame index times the
 * parent's xSpacing. When evaluateY is set, it also raises each quad by the keyframe's movement
 * value. All quads go out through DrawQuad in one vertex stream. SetDirty and UpdateYMinMax
 * trigger the rebuild.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class ConsolidatedTrackKeyframesImageBuilder : MaskableGraphic
{
    [SerializeField] protected Color unselectedColor = Color.white;
    [SerializeField] protected Color selectedColor = Color.white;
    [SerializeField] protected Sprite unselectedSprite;
    [SerializeField] protected Sprite selectedSprite;
    [SerializeField] protected bool evaluateY;

    protected ConsolidatedTrackKeyframesView parentConsolidatedView;

    protected Vector4 unselectedUVs;
    protected Vector4 selectedUVs;
    /// <summary>
    /// Lower and upper y used when evaluateY is set; movement 0 maps to x and 1 to y.
    /// </summary>
    protected Vector2 yMinMax;


    /// <summary>
    /// Reused across rebuilds and cleared at the start of each OnPopulateMesh, so quads from the
    /// previous mesh never carry over.
    /// </summary>
    protected List<UIVertex> vertexBuffer = new List<UIVertex>();
    protected List<int> indexBuffer = new List<int>();

    public virtual void Configure(ConsolidatedTrackKeyframesView parentConsolidatedView)
    {
        this.parentConsolidatedView = parentConsolidatedView;
        unselectedUVs = DataUtility.GetOuterUV(unselectedSprite);
        selectedUVs = DataUtility.GetOuterUV(selectedSprite);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public void SetDirty()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public void UpdateYMinMax(Vector2 yMinMax)
    {
        this.yMinMax = yMinMax;
        SetDirty();
    }

    // overridden only to allow us to mask the Sprite, so we don't get Image overdraw
    public override Texture mainTexture
    {
        get
        {
            // Every quad samples this one texture, so the selected and off sprite UVs are applied
            // to the unselected sprite's texture.
            return unselectedSprite == null || unselectedSprite.texture == null ? s_WhiteTexture : unselectedSprite.texture;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        vertexBuffer.Clear();
        indexBuffer.Clear();

        if (parentConsolidatedView == null)
        {
            return;
        }

        // Get the rectangle's properties
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // Calculate the corners of the rectangle
        Vector2 bottomLeft = new Vector2(0f, 0f) - rectTransform.pivot;
        bottomLeft.x *= width;
        bottomLeft.y *= height;

        IFrameContainer[] frameContainers = parentConsolidatedView.GetKeyframesForImagebuilder(this);
        bool[] selected = parentConsolidatedView.GetSelectedKeyframesForImagebuilder(this);

        if(frameContainers == null || selected == null)
        {
            return;
        }

        for (int i = 0; i < frameContainers.Length; i++)
        {
            IFrameContainer frameContainer = frameContainers[i];
            // Null slots are frames with no keyframe, or keyframes given to another builder;
            // skipping them keeps index i equal to the frame index.
            if (frameContainers[i] != null)
            {
                Vector2 currentCorner = new Vector2(bottomLeft.x, bottomLeft.y);

                float extraDimension = 0;
                if (evaluateY)
                {
                    if (frameContainer is MovementKeyframe kf)
                    {
                        // Centres the quad on the interpolated height: with yMinMax (0, 100),
                        // Movement 0.25 and a quad size of 12, the quad's bottom is 25 - 6 = 19.
                        extraDimension = Mathf.Lerp(yMinMax.x, yMinMax.y, kf.Movement);
                        extraDimension -= (parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset) / 2.0f;
                    }
                }

                // Centres the quad on its frame: with xSpacing 2, frame 10 and quad size 12, the
                // left edge is 20 - 6 = 14 past the rect's left edge.
                currentCorner += new Vector2(parentConsolidatedView.xSpacing * i - (parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset) / 2.0f, extraDimension);

                bool isSelected = selected[i];

                DrawQuad(vertexBuffer, indexBuffer, isSelected ? selectedColor : unselectedColor,
                    currentCorner, new Vector2(currentCorner.x + parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset,
                    currentCorner.y + parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset), GetSpriteUV(isSelected, frameContainers[i]));
            }
        }

        vh.AddUIVertexStream(vertexBuffer, indexBuffer);
    }

    protected virtual Vector4 GetSpriteUV(bool selected, IFrameContainer frameContainer)
    {
        if (selected == false)
        {
            return unselectedUVs;
        }
        return selectedUVs;
    }

    /// <summary>
    /// Appends one quad with vertices bottom-left, bottom-right, top-right and top-left, taking UVs
    /// from uv as (xMin, yMin, xMax, yMax). Indices are offset by the vertex count already in the
    /// list, so many quads share one buffer.
    /// </summary>
    private void DrawQuad(List<UIVertex> vertices, List<int> indices, Color quadColor, Vector2 corner1, Vector2 corner2, Vector4 uv)
    {
        UIVertex[] quad = new UIVertex[4];
        int[] quadIndices = new int[6];

        // Add the quad's vertices and triangle indices
        int startIndex = vertices.Count;

        quad[0].position = corner1;
        quad[0].uv0 = new Vector2(uv.x, uv.y);

        quad[1].position = new Vector2(corner2.x, corner1.y);
        quad[1].uv0 = new Vector2(uv.z, uv.y);

        quad[2].position = corner2;
        quad[2].uv0 = new Vector2(uv.z, uv.w);

        quad[3].position = new Vector2(corner1.x, corner2.y);
        quad[3].uv0 = new Vector2(uv.x, uv.w);

        quad[0].color = quad[1].color = quad[2].color = quad[3].color = quadColor;
        // Two triangles, (0,2,1) and (3,2,0), split the quad along its bottom-left to top-right
        // diagonal.
        quadIndices[0] = startIndex;
        quadIndices[1] = startIndex + 2;
        quadIndices[2] = startIndex + 1;
        quadIndices[3] = startIndex + 3;
        quadIndices[4] = startIndex + 2;
        quadIndices[5] = startIndex;

        // Add the quad to the vertex and index lists
        vertices.AddRange(quad);
        indices.AddRange(quadIndices);
    }
}

/*
 * Draws a line through a sequence of float Bézier curves as a UI mesh. Each curve spans one
 * horizontal interval taken from xPos, and its 0–1 output is mapped into the yMinMax range.
 * OnPopulateMesh samples each curve into points, turns each pair of points into a quad of the set
 * thickness, and joins neighboring quads with miter or bevel geometry. It then hands the whole
 * mesh to the VertexHelper in one stream. Segments steeper than maxSlope can use a separate UV
 * rectangle. Callers update the public fields and then call SetDirty.
 */
using System.Collections.Generic;
using CalveVan;
using UnityEngine;
using UnityEngine.UI;

public class TrackLineImageBuilder : MaskableGraphic 
{
    public List<FloatBezierCurve> curves = new List<FloatBezierCurve>();
    /// <summary>
    /// Curve i runs from xPos[i] to xPos[i + 1], so this list needs one more entry than curves.
    /// </summary>
    public List<float> xPos = new List<float>();
    [HideInInspector]
    public Vector2 yMinMax = Vector2.zero;

    [HideInInspector]
    public bool invalidIfSlopeGreater;
    [HideInInspector]
    public float maxSlope;

    [SerializeField]
    public float magnitudeInOneUVCLick;

    [SerializeField] 
    protected Sprite sprite;

    [SerializeField]
    protected Vector4 validUVs;
    [SerializeField]
    protected Vector4 invalidUVs;

    [SerializeField]
    protected float thickness;
    [SerializeField]
    protected float maxPointsDistance;

    protected List<UIVertex> finalVertexBuffer = new List<UIVertex>();
    protected List<int> finalIndexBuffer = new List<int>();

    public const int MAX_POINTS_PER_CURVE = 50;
    /// <summary>
    /// The buffer is reused, which caps every curve at MAX_POINTS_PER_CURVE samples.
    /// </summary>
    private Vector2[] curvePointsBuffer = new Vector2[MAX_POINTS_PER_CURVE];
    private UIVertex[] seg0VtxBuff = new UIVertex[4];
    private UIVertex[] seg1VtxBuff = new UIVertex[4];
    private UIVertex[] segBevVtxBuff = new UIVertex[4];
    private int[] indexBuffer = new int[6];

    public JoinType LineJoins;

    /// <summary>
    /// Lower limits, in radians, on the join angle for a miter and for a shortened bevel; see
    /// JoinSegments.
    /// </summary>
    const float MIN_MITER_JOIN = 0.2617994f;
    const float MIN_BEVEL_NICE_JOIN = 0.5235988f;

    public enum JoinType
    {
        Bevel,
        Miter
    }

    public virtual void Configure()
    {

    }

    public void SetDirty()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public override Texture mainTexture
    {
        get
        {
            // Falls back to the built-in white texture when there is no sprite or the sprite has
            // no texture.
            return sprite == null || sprite.texture == null ? s_WhiteTexture : sprite.texture;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        finalVertexBuffer.Clear();
        finalIndexBuffer.Clear();

        float w = rectTransform.rect.width;
        float h = rectTransform.rect.height;
        var offset = new Vector2(0 * rectTransform.pivot.x, 0 * rectTransform.pivot.y);

        offset.x = offset.x - rectTransform.pivot.x;
        offset.y = offset.y - rectTransform.pivot.y;

        // The offset equals minus the pivot times the rect size, which moves the origin to the
        // rect's bottom-left corner. A 200 by 100 rect with a centered pivot gives (-100, -50).
        offset.x *= w;
        offset.y *= h;


        for (int i = 0; i < curves.Count; i++)
        {
            var curve = curves[i];

            int points = PopulateCurvePointsBuffer(curve, xPos[i], xPos[i + 1]);

            int pointIndex = 0;

            // seg0 holds the current segment. When a further point exists, the next segment is
            // built in seg1 and joined to seg0. Then seg0, plus any bevel quad, is emitted, and
            // seg1 becomes the new seg0. The last segment of each curve is emitted without a join,
            // and no join links two curves.
            for (int p = 0; p < points - 1; p++)
            {
                var p1 = offset + curvePointsBuffer[pointIndex];
                var p2 = offset + curvePointsBuffer[pointIndex + 1];

                if (p == 0)
                    DrawSegment(ref seg0VtxBuff, p1, p2);

                if (p + 2 < points)
                {
                    var p3 = offset + curvePointsBuffer[pointIndex + 2];
                    DrawSegment(ref seg1VtxBuff, p2, p3);

                    bool createBevel = JoinSegments();

                    PopulateIndexBuffer(finalVertexBuffer.Count);
                    finalVertexBuffer.AddRange(seg0VtxBuff);
                    finalIndexBuffer.AddRange(indexBuffer);

                    if (createBevel)
                    {
                        PopulateIndexBuffer(finalVertexBuffer.Count);
                        finalVertexBuffer.AddRange(segBevVtxBuff);
                        finalIndexBuffer.AddRange(indexBuffer);
                    }

                    seg0VtxBuff[0] = seg1VtxBuff[0];
                    seg0VtxBuff[1] = seg1VtxBuff[1];
                    seg0VtxBuff[2] = seg1VtxBuff[2];
                    seg0VtxBuff[3] = seg1VtxBuff[3];
                }
                else
                {
                    PopulateIndexBuffer(finalVertexBuffer.Count);
                    finalVertexBuffer.AddRange(seg0VtxBuff);
                    finalIndexBuffer.AddRange(indexBuffer);
                }

                pointIndex++;
            }
        }

        // All curves share the buffers, so the mesh is added once after every curve is built.
        vh.AddUIVertexStream(finalVertexBuffer, finalIndexBuffer);
    }

    /// <summary>
    /// Builds two triangles for a quad stored as down1, up1, up2, down2, as (0, 2, 1) and (3, 2,
    /// 0), shifted by the count of vertices already emitted.
    /// </summary>
    void PopulateIndexBuffer(int startIndex)
    {
        indexBuffer[0] = startIndex;
        indexBuffer[1] = startIndex + 2;
        indexBuffer[2] = startIndex + 1;

        indexBuffer[3] = startIndex + 3;
        indexBuffer[4] = startIndex + 2;
        indexBuffer[5] = startIndex;
    }

    void DrawSegment(ref UIVertex[] vBuff, Vector2 p1, Vector2 p2)
    {
        Vector4 uvPositions = validUVs;

        if (invalidIfSlopeGreater)
        {
            // Vertical segments skip this test. For a steep segment, the y component of the UV
            // rectangle is multiplied by its squared length divided by magnitudeInOneUVCLick, with
            // a minimum of 1. A length of 20 with a divisor of 100 gives 400 / 100 = 4.
            if(Mathf.Abs(p2.x - p1.x) > 0.0f && Mathf.Abs((p2.y - p1.y) / (p2.x - p1.x)) >= maxSlope) 
            {
                uvPositions = invalidUVs;

                float mag = Vector2.SqrMagnitude(p2 - p1) / magnitudeInOneUVCLick;
                if (mag < 1.0f)
                    mag = 1.0f;
                

                uvPositions.y = uvPositions.y * mag;
            }
        }

        Vector2 offset = new Vector2(p1.y - p2.y, p2.x - p1.x).normalized * thickness / 2;

        Vector2 down1 = p1 - offset;
        Vector2 up1 = p1 + offset;
        Vector2 up2 = p2 + offset;
        Vector2 down2 = p2 - offset;

        vBuff[0].position = down1;
        vBuff[0].uv0 = new Vector2(uvPositions.x, uvPositions.y);

        vBuff[1].position = up1;
        vBuff[1].uv0 = new Vector2(uvPositions.z, uvPositions.y);

        vBuff[2].position = up2;
        vBuff[2].uv0 = new Vector2(uvPositions.z, uvPositions.w);
        
        vBuff[3].position = down2;
        vBuff[3].uv0 = new Vector2(uvPositions.x, uvPositions.w);

        vBuff[0].color = vBuff[1].color = vBuff[2].color = vBuff[3].color = (Color32)color;
    }

    bool JoinSegments()
    {
        Vector3 v0 = seg0VtxBuff[1].position - seg0VtxBuff[2].position;
        Vector3 v1 = seg1VtxBuff[2].position - seg1VtxBuff[1].position;
        float angle = Vector2.Angle(v0, v1) * Mathf.Deg2Rad;
        float sign = Mathf.Sign(Vector3.Cross(v0.normalized, v1.normalized).z);

        // v0 points back along the first segment and v1 forward along the second. A straight
        // continuation gives an angle near pi and a cut near zero, while a sharp turn gives a
        // large cut. With thickness 10 and a right angle, cutHeight = 10 / (2 * tan(pi/4)) = 5.
        float cutHeight = thickness / (2.0f * Mathf.Tan(angle / 2.0f));
        Vector3 bevelOffset0 = v0.normalized * cutHeight * sign;
        Vector3 bevelOffset1 = v0.normalized * cutHeight * sign;

        Vector3 inner0 = seg0VtxBuff[2].position - bevelOffset0;
        Vector3 inner1 = seg0VtxBuff[3].position + bevelOffset1;

        var join = LineJoins;

        if (join == JoinType.Miter)
        {
            // A miter needs the cut to fit within half of each segment and the angle to pass the
            // miter limit. The joined ends are then moved to shared points, and no extra quad is
            // added. Otherwise the bevel path is used.
            if (cutHeight < (v0.magnitude / 2) && cutHeight < (v1.magnitude / 2) && angle > MIN_MITER_JOIN)
            {
                seg0VtxBuff[2].position = inner0;
                seg0VtxBuff[3].position = inner1;

                seg1VtxBuff[0].position = inner1;
                seg1VtxBuff[1].position = inner0;

                return false;
            }
            else
            {
                join = JoinType.Bevel;
            }
        }

        if (join == JoinType.Bevel)
        {
            // Only the corner on the side chosen by the cross product sign is pulled in, and only
            // when the cut fits and the angle passes the bevel limit. In every bevel case, a quad
            // bridging seg0's end pair and seg1's start pair is built, and true tells the caller
            // to emit it.
            if (cutHeight < (v0.magnitude / 2) && cutHeight < (v1.magnitude / 2) && angle > MIN_BEVEL_NICE_JOIN)
            {
                if (sign < 0)
                {
                    seg0VtxBuff[2].position = inner0;
                    seg1VtxBuff[1].position = inner0;
                }
                else
                {
                    seg0VtxBuff[3].position = inner1;
                    seg1VtxBuff[0].position = inner1;
                }
            }

            segBevVtxBuff[0] = seg0VtxBuff[2];
            segBevVtxBuff[1] = seg0VtxBuff[3];
            segBevVtxBuff[2] = seg1VtxBuff[0];
            segBevVtxBuff[3] = seg1VtxBuff[1];

            return true;
        }

       
        return false;
    }

    /// <summary>
    /// With maxPointsDistance 100, a width of 50 gives Lerp(2, 50, 0.5) = 26 points. A width of
    /// zero or less gives 2, because Lerp clamps its factor.
    /// </summary>
    int PopulateCurvePointsBuffer(FloatBezierCurve curve, float xPos0, float xPos1)
    {
        float xDist = xPos1 - xPos0;

        int points = 0;
        if (xDist >= maxPointsDistance)
            points = MAX_POINTS_PER_CURVE;
        else
            points = Mathf.FloorToInt(Mathf.Lerp(2, MAX_POINTS_PER_CURVE, xDist / maxPointsDistance));


        for (int i = 0; i < points; i++)
        {
            float time = i / (float)(points - 1);
            float x = Mathf.Lerp(xPos0, xPos1, time);
            float customY = curve.Evaluate(time, 0.0001f);
            // The curve value is the Lerp factor into yMinMax, so the clamped result stays between
            // the two y limits.
            float y = Mathf.Lerp(yMinMax.x, yMinMax.y, customY);

            curvePointsBuffer[i] = new Vector2(x, y);
        }

        return points;
    }

}

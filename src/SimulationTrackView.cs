/*
 * Draws one track's simulation result as a colour strip. Each captured frame of a physics chain
 * node becomes one pixel, shaded from goodColor to badColor by where its offset lies within the
 * node's range. The pixels are packed into a texture in rows of up to 4096, and each row is shown
 * by its own clone of the image template.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimulationTrackView : MonoBehaviour {

    /// <summary>
    /// Caps the pixels per row; longer captures wrap onto further rows.
    /// </summary>
    private const int MAX_PIXELS_IN_IMAGE = 4096;

    [SerializeField] private Color goodColor = Color.black;
    [SerializeField] private Color badColor = Color.black;

    public JalveVio.Bottango.Articulation.BotAnimationTrack associatedAnimationTrack;

    [SerializeField] Image imageTemplate;

    [SerializeField] private Image leftNose;
    [SerializeField] private Image rightNose;

    public void Configure(PhysicsChainNodeView nodeView, float animationLengthInSeconds, JalveVio.Bottango.Articulation.BotAnimationTrack associatedAnimationTrack) {

        this.imageTemplate.gameObject.SetActive(true);
        this.associatedAnimationTrack = associatedAnimationTrack;

        List<Color> colorsList = new List<Color>();
        int captureCount = nodeView.frameCaptures.Count;
        // The row count is the capture count over the cap, rounded up; for example, 5000 captures
        // give 2 rows of width 2500.
        int height = Mathf.FloorToInt(captureCount / (float)MAX_PIXELS_IN_IMAGE);
         
        if(captureCount % MAX_PIXELS_IN_IMAGE != 0) {
            height++;
        }

        int width = captureCount / height;
        for (int i = 0; i < captureCount; i++) {

            float offsetValue = nodeView.frameCaptures[i].localOffset;
            float rangeMin = 0;
            float rangeMax = 0;

            // Position axes are measured against the node's position offset range, and every other
            // axis against its rotation range.
            if(nodeView.node.nodeJoint.axis == ArticulationJoint.AxisType.PosX || 
                nodeView.node.nodeJoint.axis == ArticulationJoint.AxisType.PosY ||
                nodeView.node.nodeJoint.axis == ArticulationJoint.AxisType.PosZ) {
                rangeMin = nodeView.GetMinPosOffset();
                rangeMax = nodeView.GetMaxPosOffset();
            }
            else{
                rangeMin = nodeView.GetMinRotOffset();
                rangeMax = nodeView.GetMaxRotOffset();
            }
            // InverseLerp clamps, so an offset at or past rangeMax gives pure badColor and one at
            // or below rangeMin gives pure goodColor.
            float normalizedOffsetValue = Mathf.InverseLerp(rangeMin, rangeMax, offsetValue);
            Color lerpedColor = Color.Lerp(goodColor, badColor, normalizedOffsetValue);
            
            colorsList.Add(lerpedColor);
        }

        Texture2D texture = new Texture2D(MAX_PIXELS_IN_IMAGE, height);

        // Pixels fill left to right and wrap to the next row after width pixels.
        int x = 0;
        int y = 0;
        for (int i = 0; i < colorsList.Count; i++) {
            texture.SetPixel(x, y, colorsList[i]);
            x++;
            if(x == width) {
                x = 0;
                y++;
            }
        }
        texture.Apply();
        texture.filterMode = FilterMode.Bilinear;

        for (int i = 0; i < height; i++) {
            Image newImage = Instantiate(this.imageTemplate.gameObject, this.imageTemplate.transform.parent).GetComponent<Image>();
            // Each sprite is a one-pixel-high slice of the shared texture, taken from row i.
            Sprite sprite = Sprite.Create(texture, new Rect(0, i, width, 1), new Vector2(0,0));
            newImage.sprite = sprite;
        }

        // The end caps take the colours of the first and last captures.
        this.leftNose.color = colorsList[0];
        this.rightNose.color = colorsList[colorsList.Count - 1];

        this.imageTemplate.gameObject.SetActive(false);

    }
}

/*
 * Keyframe image builder that also keeps a pool of accessory objects, one for each non-null
 * keyframe in the parent view. Each mesh rebuild flags the accessories dirty. The next LateUpdate
 * walks the parent's keyframes and pairs each one with the next non-null keyframe. It computes the
 * keyframe's x position and the width up to that neighbour, and hands both to a pooled accessory.
 * As the count changes, it spawns accessories from the template or destroys surplus ones from the
 * end of the list.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class ConsolidatedTrackKeyframesImageBuilderWithAccessoryObjects : ConsolidatedTrackKeyframesImageBuilder
{
    [SerializeField] private Transform accessoryParent;
    [SerializeField] private GameObject accessoryTemplate;
    [SerializeField] private List<IConsolidatedTrackKeyframesImageBuilderAccessoryObject> spawnedAccessories;

    private bool accessoriesDirty;

    public override void Configure(ConsolidatedTrackKeyframesView parentConsolidatedView)
    {
        base.Configure(parentConsolidatedView);
        // A fresh list is started here; accessories are then created as needed in LateUpdate.
        this.spawnedAccessories = new List<IConsolidatedTrackKeyframesImageBuilderAccessoryObject>();
        this.accessoriesDirty = true;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        // Accessories are refreshed in the next LateUpdate, so SetView and any instantiation
        // happen outside OnPopulateMesh.
        accessoriesDirty = true;
    }

    protected void LateUpdate()
    {
        if(accessoriesDirty)
        {
            accessoriesDirty = false;
            int totalCountPopulated = 0;

            if (parentConsolidatedView == null) { return; }

            for (int i = 0; i < parentConsolidatedView.keyframes.Length; i++)
            {
                IFrameContainer kfStart = parentConsolidatedView.keyframes[i];
                if (kfStart != null)
                {
                    IFrameContainer kfEnd = null;
                    // Scans forward for the next non-null slot; the last keyframe gets null, and
                    // its distance stays 0.
                    for (int n = i + 1; n < parentConsolidatedView.keyframes.Length; n++)
                    {
                        if (parentConsolidatedView.keyframes[n] != null)
                        {
                            kfEnd = parentConsolidatedView.keyframes[n];
                            break;
                        }
                    }

                    float distanceInContainerBetweenFrames = 0;
                    // Slot index i is the frame number. With width 1000 and 500 frames, frame 100
                    // sits at x 200, and a next keyframe at frame 150 gives a distance of 300 -
                    // 200 = 100.
                    float kfStartXPos = rectTransform.rect.width * ((float)i / parentConsolidatedView.animationLengthInFrames);

                    if (kfEnd != null)
                    {
                        distanceInContainerBetweenFrames = rectTransform.rect.width * ((float)kfEnd.Frame / parentConsolidatedView.animationLengthInFrames) - kfStartXPos;
                    }

                    // Accessories are reused in order; a new one is spawned only when every
                    // existing one is already assigned in this pass.
                    if (totalCountPopulated +1 > spawnedAccessories.Count)
                    {
                        GameObject go = Instantiate(accessoryTemplate, accessoryParent);
                        go.SetActive(true);
                        IConsolidatedTrackKeyframesImageBuilderAccessoryObject accessory = go.GetComponent<IConsolidatedTrackKeyframesImageBuilderAccessoryObject>();
                        spawnedAccessories.Add(accessory);
                    }

                    spawnedAccessories[totalCountPopulated].SetView(parentConsolidatedView.keyframes[i], kfEnd, kfStartXPos, distanceInContainerBetweenFrames, parentConsolidatedView.dataProvider);
                    totalCountPopulated++;
                }
            }

            if(totalCountPopulated < spawnedAccessories.Count)
            {
                int removeCount = spawnedAccessories.Count - totalCountPopulated;
                for (int i = 0; i < removeCount; i++)
                {
                    spawnedAccessories[spawnedAccessories.Count - 1].Destroy();
                    spawnedAccessories.RemoveAt(spawnedAccessories.Count - 1);
                }
            }
        }
    }
}

/*
 * Chapter parts panel. Configure spawns one cell for each part-with-quantity in the chapter, then
 * measures the title and content heights. The panel's height is the padding plus those heights,
 * clamped between minSize and the height of sizeLimitTransform. Update recalculates the height
 * whenever that limit changes.
 */
using UnityEngine;
using JalveVio.Core;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    public class Menu_ChapterParts : BaseMenuBuilder
    {
        [SerializeField]
        Menu_ChapterPartsCell cellTemplate;
        [SerializeField]
        private RectTransform sizeLimitTransform;
        [SerializeField]
        private RectTransform transformToResize;
        [SerializeField]
        private VerticalLayoutGroup contentLayoutGroup;
        [SerializeField]
        private RectTransform titleTransform;
        [SerializeField]
        private RectTransform contentTransform;

        [SerializeField]
        float minSize;

        float contentSize;
        float titleSize;

        float maxSize;
        float lastMaxSize;

        public void Configure(InstructionChapter chapter)
        {            
            // The template is switched on only while cloning so the copies start active, then
            // switched off so the template itself never shows as a row.
            cellTemplate.gameObject.SetActive(true);
            foreach (InstructionChapter.ChapterPartWithQuantity part in chapter.partsWithQuantity)
            {
               var cell =  Instantiate(cellTemplate.gameObject, cellTemplate.gameObject.transform.parent).GetComponent<Menu_ChapterPartsCell>();
                cell.Configure(part, chapter);
            }
            cellTemplate.gameObject.SetActive(false);
            // Forces the layout now so the content height read next includes the new cells rather
            // than last frame's layout.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentLayoutGroup.transform as RectTransform);
            contentSize = contentTransform.GetSize().y;
            titleSize = titleTransform.GetSize().y;
            UpdateSizing();
        }

        public void Update()
        {
            maxSize = sizeLimitTransform.GetSize().y;
            if(!Mathf.Approximately(lastMaxSize, maxSize))
            {
                UpdateSizing();
            }
        }

        void UpdateSizing()
        {
            float size = 0;
            size += contentLayoutGroup.padding.top;
            size += contentLayoutGroup.padding.bottom;
            size += titleSize;
            size += contentSize;
            // For example, padding of 10 and 10, a title of 40 and content of 300 give 360; with a
            // minSize of 100 and a limit of 250, the panel becomes 250 high.
            size = Mathf.Clamp(size, minSize, maxSize);

            transformToResize.SetSize(new Vector2(transformToResize.GetSize().x, size));
            // Y is reset to zero after resizing, which pins the panel at its anchor.
            transformToResize.anchoredPosition = new Vector2(transformToResize.anchoredPosition.x, 0);

            lastMaxSize = maxSize;
        }
    }
}

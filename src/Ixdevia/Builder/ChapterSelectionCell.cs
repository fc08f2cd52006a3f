/*
 * One row of the chapter list. Configure fills in its name and one-based step number and shows the
 * next and completed markers, and Press starts the stored chapter on its parent project.
 */
using TMPro;
using UnityEngine;

namespace Ixdevia.Builder
{
    public class ChapterSelectionCell : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI nameText;
        [SerializeField]
        private TextMeshProUGUI stepNumberText;
        [SerializeField]
        private GameObject nextStroke;
        [SerializeField]
        private GameObject nextIcon;
        [SerializeField]
        private GameObject completedIcon;

        private InstructionChapter chapter;

        public void Configure(InstructionChapter chapter, bool completed, bool next)
        {
            this.chapter = chapter;
            nameText.text = chapter.chapterName;
            // The index is zero-based, so the first chapter, at index 0, reads "1.".
            stepNumberText.text = (chapter.parentProject.GetIndexOfChapter(chapter) + 1).ToString() + ".";
            nextStroke.SetActive(next);
            nextIcon.SetActive(next);
            completedIcon.SetActive(completed);
        }

        public void Press()
        {
            chapter.parentProject.StartChapter(chapter);
        }
    }
}

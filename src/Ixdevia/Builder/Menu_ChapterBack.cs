/*
 * Back button menu that ends the selected project's current chapter, passing false.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    public class Menu_ChapterBack : BaseMenuBuilder
    {
        public void Back()
        {
            ProjectLoader.Instance.SelectedProject.EndCurrentChapter(false);
        }
    }
}

/*
 * Chapter selection menu for the selected project. Configure shows the title object matching the
 * project's progress key and builds one cell per chapter. Each cell marks whether saved progress
 * records its chapter as completed and whether it is the single chapter returned as next.
 * ResetProgress clears saved progress and rebuilds the cells, and Back disposes the project and
 * loads its splash scene asynchronously.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;



namespace Ixdevia.Builder
{
    public class Menu_ChapterSelection : BaseMenuBuilder
    {
        [SerializeField]
        private ChapterSelectionCell chapterSelectionCellTemplate;
        [SerializeField]
        private GameObject louieTitle;
        [SerializeField]
        private GameObject maxwellTitle;
        [SerializeField]
        private GameObject cogbrowTitle;

        /// <summary>
        /// Tracks the spawned cells so that ResetProgress can destroy them before rebuilding.
        /// </summary>
        List<GameObject> spawnedCells = new List<GameObject>();

        public override void Configure()
        {
            base.Configure();

            BuildCells();
        }


        public void Back()
        {
            // The project is disposed before the scene load starts.
            ProjectLoader.Instance.SelectedProject.Dispose();
            StartCoroutine(LoadSplashScreen());
        }

        private void BuildCells()
        {
            var projKey = ProjectLoader.Instance.SelectedProject.projectProgressKey;
            // Each known key shows exactly one of the three title objects; any other key leaves
            // all three as they were.
            switch (projKey)
            {
                case "Maxwell":
                    louieTitle.SetActive(false);
                    maxwellTitle.SetActive(true);
                    cogbrowTitle.SetActive(false);
                    break;
                case "Louie":
                    louieTitle.SetActive(true);
                    maxwellTitle.SetActive(false);
                    cogbrowTitle.SetActive(false);
                    break;
                case "Pirate":
                    louieTitle.SetActive(false);
                    maxwellTitle.SetActive(false);
                    cogbrowTitle.SetActive(true);
                    break;
                default:
                    break;
            }

            chapterSelectionCellTemplate.gameObject.SetActive(true);

            List<InstructionChapter> completeds = new List<InstructionChapter>();
            InstructionChapter firstUnlocked = null;

            // Saved entries are progress keys; those that map to no chapter in the project are
            // skipped.
            foreach (var completedStr in ProjectProgressHelper.GetProjectProgress(ProjectLoader.Instance.SelectedProject.projectProgressKey).completedChapters)
            {
                var chapter = ProjectLoader.Instance.SelectedProject.GetChapterForProgressKey(completedStr);
                if (chapter != null)
                {
                    completeds.Add(chapter);
                }
            }

            // The next chapter is derived from the completed list, and only the cell whose chapter
            // equals it gets the next marker.
            firstUnlocked = ProjectLoader.Instance.SelectedProject.GetNextChapterForCompleted(completeds);

            foreach (var item in ProjectLoader.Instance.SelectedProject.chapters)
            {                
                // Cells are cloned while the template is active so they start visible; the
                // template is hidden again after the loop.
                var spawned = Instantiate(chapterSelectionCellTemplate.gameObject, chapterSelectionCellTemplate.transform.parent);
                spawned.GetComponent<ChapterSelectionCell>().Configure(item, completeds.Contains(item), firstUnlocked == item);
                spawnedCells.Add(spawned);
            }


            chapterSelectionCellTemplate.gameObject.SetActive(false);

        }

        public void ResetProgress()
        {
            ProjectProgressHelper.Reset(ProjectLoader.Instance.SelectedProject.projectProgressKey);

            foreach (var item in spawnedCells)
            {
                Destroy(item);
            }
            // A fresh list replaces the old one. The destroyed cells disappear at the end of the
            // frame, after the new ones are already built.
            spawnedCells = new List<GameObject>();

            BuildCells();
        }

        IEnumerator LoadSplashScreen()
        {
            // The coroutine does nothing after loading; it only keeps running until the operation
            // reports done.
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(ProjectLoader.Instance.SelectedProject.SplashSceneName);

            // Wait until the asynchronous scene fully loads
            while (!asyncLoad.isDone)
            {
                yield return null;
            }
        }
    }
}

/*
 * The project root gathers its chapters from its children, can rewrite its own hierarchy for a
 * named revision, and plays one chapter at a time. Build collects and deactivates chapter
 * templates and announces the project; SetRevision replaces, removes or toggles objects according
 * to the matching revision entry and the swap components below it. StartChapter clones a template,
 * configures and starts the clone, and EndCurrentChapter records progress, announces the end and
 * destroys the clone. Lookups by name, progress key or completion work on the template list.
 */
using Ixdevia.Builder;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixdevia.Builder
{
    public class InstructionProject : MonoBehaviour
    {
        [HideInInspector]
        public List<InstructionChapter> chapters;
        public string SplashSceneName;

        public string uiCharAssetPath = string.Empty;

        public List<RevisionEntry> revisions = new List<RevisionEntry>();

        public bool showChapterParts = true;

        public string projectProgressKey;

        int currentChapterIndex;

        InstructionChapter spawnedChapter;

        public void Build()
        {
            chapters = new List<InstructionChapter>();
            for(int i = 0; i < transform.childCount; i++)
            {
                InstructionChapter chapter = transform.GetChild(i).gameObject.GetComponent<InstructionChapter>();
                if (chapter != null)
                {
                    chapters.Add(chapter);
                    chapter.Configure(this);
                    chapter.gameObject.SetActive(false);
                }
            }
            // Cast after every chapter is configured, so listeners see the full chapter list.
            Event_ProjectStarted.CastEvent(new Event_ProjectStartedArguments(this));
        }

        public void SetRevision(string revisionID)
        {
            // An empty ID, a project with no revisions, or an ID with no entry leaves the
            // hierarchy unchanged; the swap components below are applied only when an entry
            // matches.
            if(revisionID == string.Empty || revisions.Count == 0) return;
            RevisionEntry foundEntry = null;
            foreach(RevisionEntry entry in revisions)
            {
                if (entry.revisionID == revisionID)
                {
                    foundEntry = entry;
                    break;
                }
            }

            if (foundEntry != null)
            {
                foreach(RevisionEntry.revisionSwap swap in foundEntry.swaps)
                {
                    // A swap with no replacement just removes the original object.
                    if (swap.swap == null)
                    {
                        DestroyImmediate(swap.original);
                        continue;
                    }

                    GameObject newGameObject = Instantiate(swap.swap, swap.original.transform.parent);
                    // The replacement is appended last and moved to the original's sibling index,
                    // pushing the original down one; destroying the original then leaves the
                    // replacement in its place, e.g. at index 2 of 5.
                    newGameObject.transform.SetSiblingIndex(swap.original.transform.GetSiblingIndex());
                    newGameObject.SetActive(false);
                    // DestroyImmediate removes the object at once rather than at frame end, so
                    // child walks later in the same frame no longer see it.
                    DestroyImmediate(swap.original);
                }

                // Inactive objects are included; each swap applies unless the revision ID is in
                // its own exclusion list.
                RevisionModelSwap[] modelSwaps = this.gameObject.GetComponentsInChildren<RevisionModelSwap>(true);
                foreach(RevisionModelSwap modelSwap in modelSwaps)
                {
                    bool shouldSwap = true;
                    foreach(string checkRevisionID in modelSwap.nonSwapRevisionID)
                    {
                        if(checkRevisionID == revisionID)
                        {
                            shouldSwap = false;
                            break;
                        }
                    }

                    if(shouldSwap)
                    {
                        modelSwap.original.SetActive(false);
                        modelSwap.newModel.SetActive(true);
                    }
                }

                RevisionDetailsSwap[] detailsSwaps = this.gameObject.GetComponentsInChildren<RevisionDetailsSwap>(true);
                foreach (RevisionDetailsSwap detailsSwap in detailsSwaps)
                {
                    bool shouldSwap = true;
                    foreach (string checkRevisionID in detailsSwap.nonSwapRevisionID)
                    {
                        if (checkRevisionID == revisionID)
                        {
                            shouldSwap = false;
                            Debug.Log("ignore details swap");
                            break;
                        }
                    }

                    if (shouldSwap)
                    {
                        detailsSwap.Swap();
                        Debug.Log("swap details complete");
                    }
                }
            }
        }

        public void StartChapter(int chapterIndex)
        {
            StartChapter(chapters[chapterIndex]);
        }

        public void StartChapter(InstructionChapter chapter)
        {
            if(spawnedChapter != null)
            {
                spawnedChapter.Dispose();
                Destroy(spawnedChapter.gameObject);
            }
                

            // IndexOf compares by reference, so the chapter must be one of the templates for
            // GetCurrentChapter(true) to work; otherwise the index is -1.
            currentChapterIndex = chapters.IndexOf(chapter);
            // The template is switched on only for cloning so the clone starts active, then
            // switched off again after the clone has started.
            chapter.gameObject.SetActive(true);
            GameObject chapterGO = Instantiate(chapter.gameObject, chapter.transform.parent);
            spawnedChapter = chapterGO.GetComponent<InstructionChapter>();
            // The clone rebuilds its own step list from its copied children.
            spawnedChapter.Configure(this);
            spawnedChapter.StartChapter();
            chapter.gameObject.SetActive(false);
        }

        public void EndCurrentChapter(bool completed)
        {
            if (spawnedChapter != null)
            {
                // Progress is recorded only for a completed chapter, keyed by the project and
                // chapter progress keys.
                if (completed)
                    ProjectProgressHelper.AddChapter(projectProgressKey, spawnedChapter.chapterProgressKey);

                // The end event is cast before the clone is disposed, so listeners still see it
                // intact.
                Event_EndChapter.CastEvent(new Event_EndChapterArguments(spawnedChapter, completed));
                spawnedChapter.Dispose();
                Destroy(spawnedChapter.gameObject);
            }
        }

        public InstructionChapter GetCurrentChapter(bool original = false)
        {
            if (original)
            {
                return chapters[currentChapterIndex];
            }
            else
            {
                return spawnedChapter;
            }
        }

        public int GetIndexOfChapter(InstructionChapter chapter)
        {
            for (int i = 0; i < chapters.Count; i++)
            {
                // Matched by chapterName, so a clone resolves to its template's index; with
                // duplicate names the first wins.
                if (chapters[i].chapterName == chapter.chapterName) return i;
            }
            return -1;
        }

        public void Dispose()
        {
            // Only the templates in the list are disposed here.
            foreach (InstructionChapter chapter in chapters)
            {
                chapter.Dispose();
            }
        }

        public InstructionChapter GetChapterForProgressKey(string progressKey)
        {
            foreach(InstructionChapter chapter in chapters)
            {
                if(chapter.chapterProgressKey == progressKey)
                {
                    return chapter;
                }
            }
            return null;
        }

        public InstructionChapter GetNextChapterForCompleted(List<InstructionChapter> completedChapters)
        {
            // Returns the first chapter in order that is not in the completed list, compared by
            // reference: with A, B, C and A, C done it returns B; null once all are done.
            for(int i = 0; i < chapters.Count; i++)
            {
                if(!completedChapters.Contains(chapters[i]))
                {
                    return chapters[i];
                }
            }
            return null;
        }
    }
}

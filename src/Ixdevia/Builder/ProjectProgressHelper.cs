using System.Collections.Generic;

namespace Ixdevia.Builder
{
    /// <summary>
    /// Keeps which chapters of each build project are completed, in the player preferences under
    /// the project's progress key.
    /// </summary>
    public static class ProjectProgressHelper
    {
        private const string KEY_PREFIX = "BuilderProjectProgress_";

        public class ProjectProgress
        {
            public List<string> completedChapters = new List<string>();
        }

        /// <summary>
        /// A project with no saved progress gives an empty progress rather than null.
        /// </summary>
        public static ProjectProgress GetProjectProgress(string projectProgressKey)
        {
            ProjectProgress progress = PlayerPrefsHelper.GetObjectForKey<ProjectProgress>(KEY_PREFIX + projectProgressKey);
            if (progress == null)
            {
                progress = new ProjectProgress();
            }
            if (progress.completedChapters == null)
            {
                progress.completedChapters = new List<string>();
            }
            return progress;
        }

        /// <summary>
        /// Completing a chapter twice keeps one entry.
        /// </summary>
        public static void AddChapter(string projectProgressKey, string chapterProgressKey)
        {
            if (string.IsNullOrEmpty(chapterProgressKey))
            {
                return;
            }

            ProjectProgress progress = GetProjectProgress(projectProgressKey);
            if (!progress.completedChapters.Contains(chapterProgressKey))
            {
                progress.completedChapters.Add(chapterProgressKey);
                PlayerPrefsHelper.SetObjectForKey(KEY_PREFIX + projectProgressKey, progress);
            }
        }

        public static void Reset(string projectProgressKey)
        {
            PlayerPrefsHelper.ResetKey(KEY_PREFIX + projectProgressKey);
        }
    }
}

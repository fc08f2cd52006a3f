using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// Starts the builder scene: takes the instruction project (a scene object, or a copy of a
    /// prefab), applies the chosen revision and builds its chapters. The menus read the running
    /// project from SelectedProject.
    /// </summary>
    public class ProjectLoader : MonoBehaviour
    {
        static ProjectLoader _instance;
        public static ProjectLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ProjectLoader>();
                }
                return _instance;
            }
        }

        [SerializeField]
        private InstructionProject projectToLoad;
        [SerializeField]
        private bool instantiateProject;
        public string revisionID = string.Empty;

        public InstructionProject SelectedProject { get; private set; }

        private void Awake()
        {
            _instance = this;
        }

        private void Start()
        {
            if (projectToLoad != null)
            {
                Load(projectToLoad, revisionID);
            }
        }

        /// <summary>
        /// Replaces any running project with the given one.
        /// </summary>
        public void Load(InstructionProject project, string revision)
        {
            if (SelectedProject != null)
            {
                SelectedProject.Dispose();
            }
            SelectedProject = instantiateProject ? Instantiate(project.gameObject).GetComponent<InstructionProject>() : project;
            SelectedProject.SetRevision(revision ?? string.Empty);
            SelectedProject.Build();
        }
    }
}

namespace BottangoLegacy.V13toV14
{
    /// <summary>
    /// Moves a project saved as version 13 to version 14. As with 12 to 13, the first commit holds
    /// no record of what changed in the file, so the project is carried over as it is; the version
    /// number is raised by VersionedProjectHolderConverter.
    /// </summary>
    public class VersionMigration_v13_to_v14 : CompositeJsonMigration
    {
        public VersionMigration_v13_to_v14() : base(13, 14)
        {
        }
    }
}

namespace BottangoLegacy.V12toV13
{
    /// <summary>
    /// Moves a project saved as version 12 to version 13: the project is carried over as it is;
    /// the version number is raised by VersionedProjectHolderConverter.
    /// </summary>
    public class VersionMigration_v12_to_v13 : CompositeJsonMigration
    {
        public VersionMigration_v12_to_v13() : base(12, 13)
        {
        }
    }
}

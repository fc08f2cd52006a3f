/*
 * Declares the two serial modes, JUST_LOG and REAL.
 */
namespace CalveVan
{
    public enum SerialMode
    {
        JUST_LOG,
        REAL
    }
}

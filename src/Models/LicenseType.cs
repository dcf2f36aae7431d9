/*
 * Lists license kinds with explicit values, so reordering the members does not change them.
 */
namespace Talromex.Models
{
    public enum LicenseType
    {
        None = 0,
        Demo = 1,
        Full = 2
    }
}

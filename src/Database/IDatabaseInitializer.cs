/*
 * Declares the parameterless EnsureCreated call, which DatabaseInitializer above implements.
 */
namespace Talromex.Database
{
    public interface IDatabaseInitializer
    {
        void EnsureCreated();
    }
}

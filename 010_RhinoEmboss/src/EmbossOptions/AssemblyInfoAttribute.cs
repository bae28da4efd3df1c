/*
 * Declares an attribute taking one string argument, which its constructor discards.
 */
namespace EmbossOptions
{
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute( string str )
        {
        }
    }
}

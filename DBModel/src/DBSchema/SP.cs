/*
 * Defines an empty class whose only member is a parameterless constructor that does nothing.
 */
using LocalDB.DBNames;

namespace DBSchema
{
    public class SP
    {
        public SP()
        {
        }
    }
}

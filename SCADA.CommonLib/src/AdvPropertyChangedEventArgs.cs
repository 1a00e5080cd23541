/*
 * Extends PropertyChangedEventArgs with a settable IsModifyIgnore flag that travels with the
 * property name to change handlers.
 */
using System.ComponentModel;

namespace SCADA.CommonLib
{
    public class AdvPropertyChangedEventArgs : PropertyChangedEventArgs
    {

        public AdvPropertyChangedEventArgs(string propertyName) : base(propertyName)
        {
        }

        public bool IsModifyIgnore { get; set; }
    }
}

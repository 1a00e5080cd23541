/*
 * Attribute holding a read-only label string fixed at construction. The parameterless form leaves
 * Label null.
 */
using System;

namespace SCADA.CommonLib
{
    public class BartenderLabelAttribute : Attribute
    {
        private readonly string _label;

        public string Label
        {
            get { return this._label; }
        }

        public BartenderLabelAttribute(string label)
        {
            this._label = label;
        }

        public BartenderLabelAttribute()
        {

        }
    }
}

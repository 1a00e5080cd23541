/*
 * Attribute giving a CSV title. The parameterless constructor leaves Title null until it is set.
 */
using System;

namespace SCADA.CommonLib
{
    public class CsvLabelAttribute : Attribute
    {

        public string Title { get; set; }


        public CsvLabelAttribute()
        {

        }
        public CsvLabelAttribute(string title) 
        {
            Title = title;
        }
    }
}

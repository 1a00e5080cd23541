/*
 * Class-level attribute holding the title, column count and two layout orientations for an
 * automatically built view of a view model. It can be applied once and is not inherited.
 */
using SCADA.CommonLib.Enums;
using System;
namespace SCADA.CommonLib
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class AutoViewModelAttribute : Attribute
    {
        public int ColumnCount { get; set; } = 1;

        /// <summary>
        /// Defaults give one column, a vertical overall layout and a horizontal item layout.
        /// </summary>
        public AutoViewModelAttribute(string title, int columnCount = 1, Orientation orentation= Orientation.Vertical, Orientation itemLayoutOrientation= Orientation.Horizontal)
        {
            Title = title;
            ColumnCount = columnCount;
            Orientation = orentation;
            ItemLayoutOrientation = itemLayoutOrientation;
        }

        public string Title { get; set; }

        public Orientation Orientation { get; set; }

        public Orientation ItemLayoutOrientation { get; set; }
    }
}

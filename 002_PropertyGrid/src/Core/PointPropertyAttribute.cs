using System;

namespace Velmetix.Core
{
    /// <summary>
    /// A point (X, Y) edited as two numbers, each kept within its bounds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PointPropertyAttribute : PropertyAttribute
    {
        public PointPropertyAttribute(string displayName) : base(displayName)
        {
            Editor = "PointEditor";
        }

        public double MaxX { get; set; } = double.MaxValue;

        public double MaxY { get; set; } = double.MaxValue;
    }
}

/*
 * Property attribute for numeric properties. It selects the Number editor, holds a Step setting,
 * and validates values against the inclusive Min to Max range.
 */
using System;
using System.Collections.Generic;

namespace Velmetix.Core {
    [AttributeUsage(AttributeTargets.Property)]
    public class FloatPropertyAttribute : PropertyAttribute {
        private double min;
        private double max;
        private double step;

        public FloatPropertyAttribute(string displayName) : base(displayName) {
            // With these defaults, 0 up to double.MaxValue is allowed, so a negative value fails
            // validation unless Min is lowered.
            Min = 0;
            Max = double.MaxValue;
            Step = 0.1;

            Editor = "Number";
        }

        public double Min {
            get => min;
            set => min = value;
        }

        public double Max {
            get => max;
            set => max = value;
        }

        public double Step {
            get => step;
            set => step = value;
        }

        /// <summary>
        /// Accepts a boxed double, or a string parsed with the current culture. Anything else,
        /// including null or a boxed int or float, fails as unreadable. With the defaults, "-1"
        /// fails the range check and "abc" fails as unreadable.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors) {
            validationErrors = new List<string>();

            if (value is double d) {
                if (d < Min || d > Max) {
                    validationErrors.Add("Number is out of range: " + Min.ToString() + " - " + Max.ToString());
                    return false;
                }
            } else if (value is string s) {
                if (double.TryParse(s, out d)) {
                    if (d < Min || d > Max) {
                        validationErrors.Add("Number is out of range: " + Min.ToString() + " - " + Max.ToString());
                        return false;
                    }
                } else {
                    validationErrors.Add("Could not read the value as a number");
                    return false;
                }
            } else {
                validationErrors.Add("Could not read the value as a number");
                return false;
            }

            return true;
        }
    }
}

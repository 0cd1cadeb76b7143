/*
 * Two property attributes tie a numeric property to an inclusive range and check candidate values
 * against it. Each sets its editor name in the constructor and exposes its bounds as named
 * attribute arguments. Each overrides Validate to accept either its own numeric type or a string
 * to parse, and returns false with one message on failure. Any other input type fails with an
 * internal-error message.
 */
using System;
using System.Collections.Generic;
using Velmetix.Core;

namespace Cocktail.Model;

[AttributeUsage(AttributeTargets.Property)]
public class RangedFloatPropertyAttribute : PropertyAttribute
{
    /// <summary>
    /// The defaults give a 0 to 1 range in 0.1 steps unless they are overridden as named arguments
    /// where the attribute is applied.
    /// </summary>
    double minValue = 0;
    double maxValue = 1;
    double stepValue = 0.1;

    public RangedFloatPropertyAttribute(string displayName)
        : base(displayName)
    {
        Editor = "RangedFloatTemplate";
    }

    public Double Min
    {
        get
        {
            return minValue;
        }
        set
        {
            minValue = value;
        }
    }
    public Double Max
    {
        get
        {
            return maxValue;
        }
        set
        {
            maxValue = value;
        }
    }
    public Double Step
    {
        get
        {
            return stepValue;
        }
        set
        {
            stepValue = value;
        }
    }

    /// <summary>
    /// Bounds are inclusive: with the defaults, 1.0 passes and 1.01 fails. validationErrors is
    /// always a new list, and it stays empty on success.
    /// </summary>
    public override bool Validate(object value, out ICollection<string> validationErrors)
    {
        validationErrors = new List<string>();
        // A boxed float or int is not a Double, so it falls through to the internal-error branch.
        if (value is Double)
        {
            double r = (Double)value;
            if (r < Min || r > Max)
            {
                validationErrors.Add("Value must be between " + Min.ToString() + " and " + Max.ToString() + ".");
                return false;
            }
        }
        else if (value is string)
        {
            double intValue;
            // Parsing follows the current culture's number format.
            if (double.TryParse((string)value, out intValue))
            {
                if (intValue < Min || intValue > Max)
                {
                    validationErrors.Add("Value must be between " + Min.ToString() + " and " + Max.ToString() + ".");
                    return false;
                }
            }
            else
            {
                validationErrors.Add("Value must be a number.");
                return false;
            }
        }
        else
        {
            validationErrors.Add("Internal error. Could not parse value.");
            return false;
        }

        return true;

    }
}

[AttributeUsage(AttributeTargets.Property)]
public class RangedIntPropertyAttribute : PropertyAttribute
{
    int minValue = 0;
    /// <summary>
    /// Max defaults to Int32.MaxValue, so only the lower bound of 0 applies unless Max is set.
    /// SliderMax, LowRate and HighRate play no part in validation.
    /// </summary>
    int maxValue = System.Int32.MaxValue;
    int sliderMaxValue = 12;
    int lowRateValue = 1;
    int highRateValue = 10;

    public RangedIntPropertyAttribute(string displayName)
        : base(displayName)
    {
        Editor = "RangedIntegerTemplate";
    }

    public int Min
    {
        get
        {
            return minValue;
        }
        set
        {
            minValue = value;
        }
    }
    public int Max
    {
        get
        {
            return maxValue;
        }
        set
        {
            maxValue = value;
        }
    }


    public int SliderMax
    {
        get
        {
            return sliderMaxValue;
        }
        set
        {
            sliderMaxValue = value;
        }
    }

    public int LowRate
    {
        get
        {
            return lowRateValue;
        }
        set
        {
            lowRateValue = value;
        }
    }

    public int HighRate
    {
        get
        {
            return highRateValue;
        }
        set
        {
            highRateValue = value;
        }
    }

    /// <summary>
    /// Same inclusive check as the float version. For example, GridTool's Min = 1 rejects 0 and "0"
    /// but accepts "1".
    /// </summary>
    public override bool Validate(object value, out ICollection<string> validationErrors)
    {
        validationErrors = new List<string>();
        if (value is int)
        {
            int r = (int)value;
            if (r < Min || r > Max)
            {
                validationErrors.Add("Value must be between " + Min.ToString() + " and " + Max.ToString() + ".");
                return false;
            }
        }
        else if (value is string)
        {
            int intValue;
            // Int32.TryParse rejects decimals and out-of-range text such as "1.5" or "3000000000",
            // which gives "Value must be a number.".
            if (Int32.TryParse((string)value, out intValue))
            {
                if (intValue < Min || intValue > Max)
                {
                    validationErrors.Add("Value must be between " + Min.ToString() + " and " + Max.ToString() + ".");
                    return false;
                }
            }
            else
            {
                validationErrors.Add("Value must be a number.");
                return false;
            }
        }
        else
        {
            validationErrors.Add("Internal error. Could not parse value.");
            return false;
        }

        return true;
    }
}

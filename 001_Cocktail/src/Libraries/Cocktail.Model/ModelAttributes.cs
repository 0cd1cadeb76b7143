/*
 * Marks a property as a unit value, so it uses the unit editor and UnitConverter, and can be set
 * to reject negative numbers.
 */
using Velmetix.Core;
using System.Collections.Generic;

namespace Cocktail.Model;

[AttributeUsage(AttributeTargets.Property)]
public class UnitPropertyAttribute : PropertyAttribute
{
   bool _allowNegative = true;

   public UnitPropertyAttribute(string displayName) : base(displayName)
   {
      Editor = ConstantsCocktail.UNIT_EDITOR;
      Converter = new UnitConverter();
   }

   public bool AllowNegative { get => _allowNegative; set => _allowNegative = value; }

   public override bool Validate(object value, out ICollection<string> validationErrors)
   {
      validationErrors = [];
      // When negatives are allowed, every value passes, including null.
      if (!AllowNegative)
      {
         if (value is double d)
         {
            if (d < 0)
            {
               validationErrors.Add("Value cannot be negative.");
               return false;
            }
         }
         else if (value is string s)
         {
            // Strings are parsed in the current culture. "-2" fails as negative, "abc" fails as
            // invalid, and any other type fails as invalid.
            if (double.TryParse(s, out double result))
            {
               if (result < 0)
               {
                  validationErrors.Add("Value cannot be negative.");
                  return false;
               }
            }
            else
            {
               validationErrors.Add("Invalid value.");
               return false;
            }
         }
         else
         {
            validationErrors.Add("Invalid value.");
            return false;
         }

      }
      return true;
   }
}

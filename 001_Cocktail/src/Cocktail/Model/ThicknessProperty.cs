/*
 * A property attribute that pairs a property with the thickness editor and extended-editor
 * template names.
 */
using System;
using Velmetix.Core;
using System.Windows;

namespace Cocktail.Model;

[AttributeUsage(AttributeTargets.Property)]
public class ThicknessPropertyAttribute : PropertyAttribute
{
    public ThicknessPropertyAttribute(string displayName)
        : base(displayName)
    {
        Editor = "ThicknessTemplate";
        ExtendedEditor = "ThicknessExtendedTemplate";
    }
}

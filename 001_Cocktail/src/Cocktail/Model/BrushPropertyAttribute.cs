/*
 * Marks a property for editing as a brush in the brush editor template.
 */
using Velmetix.Core;
using System;

namespace Cocktail.Model
{
	[AttributeUsage(AttributeTargets.Property)]
	public class BrushPropertyAttribute : PropertyAttribute
	{
		public BrushPropertyAttribute(string displayName) : base(displayName)
		{
			Editor = "BrushHolderTemplate";
		}

		public bool SolidColorOnly
		{
			get => mSolidColorOnly;
			set
			{
				mSolidColorOnly = value;
				// Setting this to false afterwards keeps whatever editor is already set.
				if (value)
					Editor = "SolidColorBrushHolderTemplate";
			}
		}

		private bool mSolidColorOnly;
	}
}

/*
 * A file-path attribute that requires a CMYK profile, but only while a named sibling property has
 * a given value. Validate checks that condition first, then runs the base file-path checks, then
 * asks ColorManagedExporter whether the file is a CMYK profile.
 */
using System.Collections.Generic;
using Velmetix.Core;
using Cocktail.Model.Export;

namespace Cocktail.Model
{
	public class CmykProfilePropertyAttribute : FilePathPropertyAttribute
	{
		private readonly string mActiveWhenProperty;
		private readonly object mActiveWhenValue;

		public CmykProfilePropertyAttribute(string displayName, string activeWhenProperty, object activeWhenValue)
			: base(displayName)
		{
			mActiveWhenProperty = activeWhenProperty;
			mActiveWhenValue = activeWhenValue;
		}

		/// <summary>
		/// Names the sibling so that changes to it re-run this validation, or returns null when
		/// there is no condition.
		/// </summary>
		public override IEnumerable<string> ValidationDependsOn
			=> string.IsNullOrEmpty(mActiveWhenProperty) ? null : new[] { mActiveWhenProperty };

		public override bool Validate(object value, PropertyCollection siblings, out ICollection<string> validationErrors)
		{
			validationErrors = new List<string>();

			if (siblings != null && !string.IsNullOrEmpty(mActiveWhenProperty))
			{
				var brotherValue = siblings[mActiveWhenProperty]?.Value;
				// A null expected value means the rule is active whenever the sibling has any
				// value. Otherwise the sibling's value must Equal the expected one.
				bool active = mActiveWhenValue == null ? brotherValue != null : brotherValue != null && brotherValue.Equals(mActiveWhenValue);
				if (!active)
					return true;
			}

			// This call replaces the error list created above with the base class's list.
			if (!base.Validate(value, out validationErrors))
				return false;

			string relativePath = (value as FilePath)?.FullPath ?? value as string;
			if (ColorManagedExporter.IsCmykProfile(relativePath) == false)
			{
				validationErrors.Add("Select a CMYK profile to use with CMYK output.");
				return false;
			}

			return true;
		}
	}
}

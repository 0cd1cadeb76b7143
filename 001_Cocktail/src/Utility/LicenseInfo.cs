namespace Cocktail.Utility.Licensing {
	/// <summary>
	/// Hold license information.
	/// </summary>
	public class LicenseInfo {
		/// <summary>
		/// Both properties start null, and values are stored as given without any check.
		/// </summary>
		public LicenseInfo () {
		}
		private string licenseString;
		/// <summary>
		/// Gets or sets the license string.
		/// </summary>
		/// <value>
		/// The license string.
		/// </value>
		public string LicenseString {
			get => licenseString;
			set => licenseString = value;
		}
		private string licensee;
		/// <summary>
		/// Gets or sets the licensee email address.
		/// </summary>
		/// <value>
		/// The licensee email address.
		/// </value>
		public string Licensee {
			get => licensee;
			set => licensee = value;
		}
	}
}

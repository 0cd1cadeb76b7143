// The table of strings the obfuscator moved out of the tool view models, SetViewModel and DialogUtility.
namespace Cocktail.Properties {

   internal static class Resources
   {
      public const string QrCodeToolViewModel_Name = "QR Code";
      public const string QrCodeToolViewModel_Description = "Creates a QR Code.";
      public const string SelectToolView_Name = "Select";
      public const string SelectToolView_Description = "Selects and moves layers.";
      public const string mnuFileNewSet = "New Set";
      public const string barAvailablePartFilterAny = "(any)";
      public const string WRN_USER_CANCELED = "Cancelled by the user.";
   }
}

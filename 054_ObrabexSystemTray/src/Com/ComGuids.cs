/*
 * The GUID strings are declared as constants so they can be used as attribute arguments, which
 * must be compile-time constants.
 */
namespace Obrabex.SystemTray.Com
{
	class ComGuids
	{
		public const string ISdxCreator = "2C61C118-A53E-4b98-B700-8068997A6F4E";
		public const string ISwitchPackage = "1E3D7833-ED81-4481-B2EB-044BF4DB0072";
		public const string IPackageExtractor = "6F1ECCE7-BD93-4fed-AF89-DF36EEB65991";
		public const string SwitchPackageClass = "E2A2D6E8-4F42-4456-9200-61A41A42E017";
		public const string ComPackageExtractor = "C7EA4E26-82BE-42e7-906F-EC44BC204F34";
		public const string SdxCreatorClass  = "983518ED-0333-48ed-86CA-F898BA6856C6";
	}
}

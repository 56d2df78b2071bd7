using System.Windows;

// The CredentialsEntry screens and the WebAuthProviderLogin template live in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

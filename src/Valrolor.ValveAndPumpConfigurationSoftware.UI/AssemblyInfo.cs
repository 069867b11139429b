using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

[assembly: AssemblyDescription("Valrolor.ValveAndPumpConfigurationSoftware.UI.dll")]
[assembly: AssemblyCopyright("Copyright © VALROLOR GmbH 2025")]
[assembly: AssemblyVersion("4.4.7654.0")]
[assembly: AssemblyInformationalVersion("4.4.7654, CRCFFFFBD50")]
[assembly: AssemblyFileVersion("4.4.7654.0")]

[assembly: InternalsVisibleTo("Valrolor.ValveAndPumpConfigurationSoftware.UI.Tests")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("clr-namespace:Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;assembly=Valrolor.ValveAndPumpConfigurationSoftware.UI", "Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls")]
[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.MainAssembly)]

/*
 * Keeps one user-scoped ArrayList setting, saved in binary form, through the .NET application
 * settings system.
 */
namespace Valrolor.Common
{
    using System.Collections;
    using System.Configuration;

    public class ArrayListApplicationSettings : ApplicationSettingsBase
    {
        [SettingsSerializeAs(SettingsSerializeAs.Binary), UserScopedSetting, DefaultSettingValue("")]
        public ArrayList ArrayList =>
            ((ArrayList) this["ArrayList"]);
    }
}

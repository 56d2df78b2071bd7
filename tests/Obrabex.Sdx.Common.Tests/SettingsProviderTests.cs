/*
 * Checks that user-scoped string settings containing markup characters come back unchanged after a
 * save and a load, under both String and Xml serialization. The test points XDG_DATA_HOME at a
 * fresh temp directory, saves through one provider instance and reads through another, then
 * restores the variable and deletes the directory.
 */
using System;
using System.Configuration;
using System.IO;
using Obrabex.Sdx.Common;
using Xunit;

public class SettingsProviderTests
{
    static SettingsProperty UserSetting(string name, SettingsSerializeAs serializeAs)
    {
        var property = new SettingsProperty(name) { PropertyType = typeof(string), SerializeAs = serializeAs };
        // The UserScopedSettingAttribute marks the property as a user setting rather than an
        // application setting.
        property.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
        return property;
    }

    [Fact]
    public void UserSettingsWithMarkupCharactersSurviveSaveAndLoad()
    {
        var home = Path.Combine(Path.GetTempPath(), "sdx-settings-" + Guid.NewGuid().ToString("N"));
        var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        try
        {
            var properties = new SettingsPropertyCollection { UserSetting("Signature", SettingsSerializeAs.String), UserSetting("Token", SettingsSerializeAs.Xml) };
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in properties)
                values.Add(new SettingsPropertyValue(property) { PropertyValue = "Smith & Sons <sales>" });
            new SdxSettingsProvider { ApplicationName = "Test App" }.SetPropertyValues(new SettingsContext(), values);

            // A second provider instance means the values must come back from what was written,
            // not from the first instance.
            var read = new SdxSettingsProvider { ApplicationName = "Test App" }.GetPropertyValues(new SettingsContext(), properties);
            Assert.Equal("Smith & Sons <sales>", read["Signature"].PropertyValue);
            Assert.Equal("Smith & Sons <sales>", read["Token"].PropertyValue);
        }
        finally
        {
            // When the variable was unset before, previous is null, and setting null removes it
            // again.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            if (Directory.Exists(home)) Directory.Delete(home, true);
        }
    }
}

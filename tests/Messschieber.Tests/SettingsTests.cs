/*
 * Writes a value and a preset list to the shared user settings, saves them and blanks them in
 * memory, so the asserts pass only if Reload restores the saved values.
 */
using System.Collections.Specialized;
using System.Linq;
using seltemex.messschieber.Properties;
using Xunit;

namespace seltemex.messschieber.Tests;

public class SettingsTests
{
    [Fact]
    public void ValueAndPresetsSurviveSaveAndReload()
    {
        Settings.Default.Value = 123;
        Settings.Default.UserPresets = new StringCollection { "<ConfigItem />" };
        Settings.Default.Save();

        Settings.Default.Value = 0;
        Settings.Default.UserPresets = null;
        Settings.Default.Reload();

        Assert.Equal(123, Settings.Default.Value);
        Assert.Equal(new[] { "<ConfigItem />" }, Settings.Default.UserPresets.Cast<string>());
    }
}

using System.IO;
using BepInEx.Configuration;
using DualWeapons;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void WeaponSettingsAreFixedUnlessExposed()
        {
            string path = Path.Combine(Path.GetTempPath(), "dw-settings-" + Path.GetRandomFileName() + ".cfg");
            var cfg = new ConfigFile(path, false);
            bool before = Settings.Expose;
            try
            {
                Settings.Expose = false;
                Opt<float> hidden = Settings.Bind(cfg, "W", "Hidden", 3f, "d");
                Settings.Expose = true;
                Opt<float> shown = Settings.Bind(cfg, "W", "Shown", 4f, "d", new AcceptableValueRange<float>(0f, 5f));
                cfg.Save();
                string text = File.ReadAllText(path);
                Assert.DoesNotContain("Hidden", text);
                Assert.Contains("Shown = 4", text);
                // The exposed value follows its entry, read on every access, clamped by its range.
                File.WriteAllText(path, text.Replace("Shown = 4", "Shown = 9"));
                cfg.Reload();
                Assert.Equal(5f, shown.Value);
                Assert.Equal(3f, hidden.Value);
            }
            finally
            {
                Settings.Expose = before;
                File.Delete(path);
            }
        }
    }
}

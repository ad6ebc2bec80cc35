/*
 * Round-trips the out-of-browser and in-browser settings files through a temporary file. Each test
 * sets properties on one instance, writes it to the path, loads a fresh instance from that same
 * path and compares the values.
 */
using System.IO;
using Microsoft.VisualStudio.Silverlight;
using Xunit;

namespace Tests
{
    public class SettingsFileTests
    {
        [Fact]
        public void OutOfBrowserSettingsWrittenLoadBack()
        {
            // GetTempFileName creates a unique empty file, so the path already exists when Write
            // is called.
            string file = Path.GetTempFileName();
            var settings = new OutOfBrowserSettingsFile();
            settings.ClearSettings();
            settings.ShortName = "App";
            settings.Title = "My window";
            settings.Description = "About the app";
            settings.Height = 300;
            settings.Width = 400;
            settings.GPUAcceleration = true;
            settings.IsElevated = true;
            settings.UseManualWindowLocation = true;
            settings.Top = 10;
            // Left is set to 0 so the round trip also covers a zero coordinate beside the non-zero
            // Top.
            settings.Left = 0;
            settings.Write(file);

            var loaded = new OutOfBrowserSettingsFile();
            loaded.Load(file);
            Assert.Equal("App", loaded.ShortName);
            Assert.Equal("My window", loaded.Title);
            Assert.Equal("About the app", loaded.Description);
            Assert.Equal(300, loaded.Height);
            Assert.Equal(400, loaded.Width);
            Assert.True(loaded.GPUAcceleration);
            Assert.True(loaded.IsElevated);
            Assert.True(loaded.UseManualWindowLocation);
            Assert.Equal(10, loaded.Top);
            Assert.Equal(0, loaded.Left);
            // A freshly loaded instance must report no unsaved changes.
            Assert.False(loaded.Dirty);
        }

        [Fact]
        public void InBrowserSettingsWrittenLoadBack()
        {
            string file = Path.GetTempFileName();
            var settings = new InBrowserSettingsFile();
            settings.IsElevated = true;
            // Only IsElevated is set, so this checks that a single flag survives the write and
            // load.
            settings.Write(file);

            var loaded = new InBrowserSettingsFile();
            loaded.Load(file);
            Assert.True(loaded.IsElevated);
        }
    }
}

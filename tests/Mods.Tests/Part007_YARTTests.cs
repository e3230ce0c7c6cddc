/*
 * The host must construct the YART mod, which logs its patch message. Opening its settings window
 * and clicking close must close the dialog and write a settings file whose name comes from the
 * folder "007_YART" and the mod class name.
 */
using System.IO;
using Verse;
using Xunit;
using YART;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part007_YARTTests
    {
        private readonly HostFixture host;
        public Part007_YARTTests(HostFixture host) { this.host = host; }

        [Fact]
        public void J1_HostConstructsModWhichPatchesAndLogs()
        {
            Assert.NotNull(host.ModOf<YARTMod>());
            Assert.True(Log.Has("Message", "[YART] Patched!"));
        }

        [Fact]
        public void J2_SettingsWindowDrawsAndSavesOnClose()
        {
            YARTMod mod = host.ModOf<YARTMod>();
            Dialog_ModSettings dialog = HostFixture.Draw(new Dialog_ModSettings(mod));
            HostFixture.Click(dialog, "CloseButton");
            Assert.False(dialog.IsOpen);
            Assert.True(File.Exists(LoadedModManager.GetSettingsFilename("007_YART", nameof(YARTMod))));
        }
    }
}

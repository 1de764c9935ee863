/*
 * Checks the plugin through the example Program: the settings file written on load, which jumps
 * give "AscendDescend" instead of "Jump", and which gold gains refresh Gold Rush. Tests that
 * change a setting set it back to its default at the end, since settings are static and shared by
 * every test.
 */
using EntityStates.Digger;
using MinerSpeedFlips.Example;
using System.IO;
using Xunit;

// The plugin's patches and settings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinerSpeedFlips.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Loads the plugin once, before any test runs, so the settings file exists and the
        /// settings are bound.
        /// </summary>
        static PluginTests()
        {
            Program.Load();
        }

        [Fact]
        public void LoadWritesTheThreeSettingsWithTheirDefaults()
        {
            string text = File.ReadAllText("BepInEx/config/evrotor.minerspeedflips.cfg");
            Assert.Contains("Flip Speed Threshold v2 = 20\n", text);
            Assert.Contains("Gold Rush Stack Threshold v5 = 2\n", text);
            Assert.Contains("Gold needed to refresh Gold Rush = 0.25\n", text);
        }

        [Fact]
        public void OnlySlowMinerJumpsLoseTheBackflip()
        {
            Assert.Equal("AscendDescend", Program.Jump("MinerBody", 8f, 0));
            Assert.Equal("Jump", Program.Jump("MinerBody", 25f, 0));
            Assert.Equal("Jump", Program.Jump("MinerBody", 8f, 3));
            Assert.Equal("Jump", Program.Jump("CommandoBody", 8f, 0));
            Plugin.GoldRushThreshold.Value = 0;
            Assert.Equal("AscendDescend", Program.Jump("MinerBody", 8f, 3));
            Plugin.GoldRushThreshold.Value = 2;
        }

        [Fact]
        public void OnlyLargeGoldGainsRefreshGoldRush()
        {
            // A gain of 10 at coefficient 1 turns the one half-time stack into three stacks at 10,
            // while a gain of 1 at coefficient 2 leaves it at 5.
            Assert.Equal(new[] { 10f, 10f, 10f }, Program.Timers(Program.Gold(1f, 100, 110)));
            DiggerMain state = Program.Gold(2f, 100, 101);
            Assert.Equal(new[] { 5f }, Program.Timers(state));
            state.RefreshExistingStacks();
            Assert.Equal(new[] { 10f }, Program.Timers(state));
            Plugin.RefreshThreshold.Value = 0f;
            Assert.Equal(new[] { 10f }, Program.Timers(Program.Gold(2f, 100, 101)));
            Plugin.RefreshThreshold.Value = 0.25f;
        }
    }
}

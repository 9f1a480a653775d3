using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using sellavio.Tools;
using Xunit;

namespace sellavio.Tests
{
    public class OverclockTests : IClassFixture<ConsoleStub>
    {
        [Fact]
        public void AmdSmartOverclockPicksSettingsByModelAndMemory()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.SelectIds(1003, 1004, 1006, 1009);
                // Each tick is a (model, memory, core) triple. Tick unchecks every model first, so
                // only the listed nodes are checked when the dialog returns OK.
                using (new Modals(Tick(("580", "Samsung", 1111), ("580", "Hynix", 1122), ("5700", "Default", 1133))))
                    form.Raise("AmdSuperOverclockingMenuItem_Click");
                // A model's own memory entry wins over that model's Default entry: 1006's Hynix
                // cards take 1122, not the 5700 Default's 1133.
                Assert.Equal(new[] { "1111", "1111" }, Saved(form, 1009).Amd_OC.Amd_Single_OC.Select(o => o.CORE_CLOCK));
                Assert.Equal(Enumerable.Repeat("1122", 8), Saved(form, 1006).Amd_OC.Amd_Single_OC.Select(o => o.CORE_CLOCK)); // SK Hynix
                Assert.Equal(Enumerable.Repeat("1133", 6), Saved(form, 1003).Amd_OC.Amd_Single_OC.Select(o => o.CORE_CLOCK)); // Micron → Default
                Assert.Null(Saved(form, 1004).Amd_OC.Amd_Single_OC); // RX 570: neither it nor Default ticked
                Assert.Contains("a01-03     -> 没有勾选的核心类型: 570", OverclockLog());

                form.SelectIds(1004);
                // A Default/Default entry then covers a model that has no ticked entry of its own,
                // as the RX 570 rig shows.
                using (new Modals(Tick(("Default", "Default", 1144))))
                    form.Raise("AmdSuperOverclockingMenuItem_Click");
                Assert.Equal(Enumerable.Repeat("1144", 8), Saved(form, 1004).Amd_OC.Amd_Single_OC.Select(o => o.CORE_CLOCK));
            }
        }

        [Fact]
        public void NvidiaBatchOverclockSetsEveryGpuAndStopsAtAmdRigs()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.SelectIds(1001, 1007);
                // 1001 is an AMD rig, so nothing is saved for it, and it is logged as unsupported.
                // The Nvidia rig still gets all four cards.
                using (new Modals(Nvidia(false, 100, 1500, 70, 110)))
                    form.Raise("NvidiaBatchOverclockMenuItem_Click");
                // Each entry reads clock, mem, fan and power limit, as typed in the dialog.
                Assert.Equal(Enumerable.Repeat("100,1500,70,110", 4), Nv(form, 1007));
                Assert.Empty(Nv(form, 1001));
                var log = OverclockLog();
                Assert.Contains("n01-02     -> 0:2060s    1:2060s    2:2060s    3:2060s    n01-02超频设置成功，共4张卡", log);
                Assert.Contains("a01-01     -> 不支持的显卡类型: amd", log);
            }
        }

        [Fact]
        public void NvidiaOneHighOnlyLowersClockAndMemoryAndRaisesThePowerLimit()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.SelectIds(1002, 1005, 1010);
                // In one-high mode each saved GPU keeps the lower clock and memory and the higher
                // power limit, and the fan is always the target's 60. For example, saved
                // -200/2400/130 against -150/2350/125 gives -200/2350/130.
                using (new Modals(Nvidia(true, -150, 2350, 60, 125)))
                    form.Raise("NvidiaBatchOverclockMenuItem_Click");
                // Saved per GPU -200/2400/130, -200/2400/130 and -150/2300/125: the last is already
                // at or below the target and is left out.
                Assert.Equal(Enumerable.Repeat("-200,2350,60,130", 2), Nv(form, 1002));
                // Saved for the rig only, 0/1000/80.
                Assert.Equal(Enumerable.Repeat("-150,1000,60,125", 8), Nv(form, 1010));
                // Nothing saved: the target.
                Assert.Equal(Enumerable.Repeat("-150,2350,60,125", 6), Nv(form, 1005));
            }
        }

        [Fact]
        public void SingleOverclockLoadsTheRigSubmitsItAndReboots()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                // startTime is read before the job, so a changed value after the reboot box is
                // ticked shows the rig restarted.
                var started = form.Row(1001).startTime;
                form.SelectIds(1001);
                decimal[] loaded = null;
                // The handler waits until the AMD controls exist and form.sellavio is no longer
                // visible. Only then are the rig's loaded values in the controls.
                using (new Modals(Ui.When(f => ((SingleOverclockForm)f).AmdOverClockControls != null && !form.sellavio.Visible, f =>
                {
                    var gpus = ((SingleOverclockForm)f).AmdOverClockControls;
                    loaded = gpus.Select(g => g.CoreClock.Value).ToArray();
                    gpus[0].MemClock.Value = 2100;
                    f.Get<CheckBox>("RebootCheckBox").Checked = true;
                    f.DialogResult = DialogResult.OK;
                })))
                    form.Raise("SingleOverClockMenuItem_Click");
                // Only GPU0's memory is edited. The other cards keep their loaded memory clocks
                // when submitted.
                Assert.Equal(new[] { 1150m, 1150m, 1100m, 1100m }, loaded);
                Assert.Equal(new[] { "2100", "2050", "2000", "2000" }, Saved(form, 1001).Amd_OC.Amd_Single_OC.Select(o => o.MEM_CLOCK));
                form.Query();
                Assert.NotEqual(started, form.Row(1001).startTime);
            }
        }

        [Fact]
        public void SingleOverclockLoadsRigsWhoseSharedSettingsAreMissing()
        {
            // The seed is copied with one rig's Amd_OC and another's Nvidia_OC set to null, and a
            // console stub of its own serves that copy.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(ConsoleStub.Repo, "stubs", "console", "farm.json")));
            seed["rigs"][0]["Amd_OC"] = null;    // a01-01, four AMD cards
            seed["rigs"][1]["Nvidia_OC"] = null; // n01-01, three Nvidia cards
            File.WriteAllText("no-oc.json", seed.ToString());
            // The working directory is put back in finally, since other tests read config.ini and
            // logs relative to it.
            var dir = Environment.CurrentDirectory;
            try
            {
                using (new ConsoleStub(Path.GetFullPath("no-oc.json")))
                {
                    // A window of its own for each rig: the program reuses the dialog, and Mono
                    // does not always raise its Shown (which loads the rig) again.
                    int Cards(int id, Func<SingleOverclockForm, Control[]> controls)
                    {
                        // -1 stays if the dialog never builds its controls before the 20 second
                        // deadline, and the assertion then fails instead of hanging.
                        var cards = -1;
                        var until = DateTime.Now.AddSeconds(20);
                        using (var form = App.LogIn())
                        {
                            form.Query();
                            form.SelectIds(id);
                            using (new Modals(Ui.When(f => DateTime.Now > until || controls((SingleOverclockForm)f) != null && !form.sellavio.Visible, f =>
                            {
                                // Null slots in the control array are not counted as cards.
                                cards = controls((SingleOverclockForm)f)?.Count(c => c != null) ?? -1;
                                f.DialogResult = DialogResult.Cancel;
                            })))
                                form.Raise("SingleOverClockMenuItem_Click");
                        }
                        return cards;
                    }
                    Assert.Equal(4, Cards(1001, f => f.AmdOverClockControls));
                    Assert.Equal(3, Cards(1002, f => f.NvidiaOverClockControls));
                }
            }
            finally
            {
                Environment.CurrentDirectory = dir;
            }
        }

        [Fact]
        public void EmptySettingsAreOneKeyWhetherNullOrBlank()
        {
            // Null, "{}" and blank-string settings must be one key, so Distinct leaves a single
            // item even though the first arguments differ (0 and 1).
            Assert.Single(new[] { new AmdOverClock(0), JsonConvert.DeserializeObject<AmdOverClock>("{}"), new AmdOverClock(1, " ", "", "", "", "", "", "", "") }.Distinct());
            Assert.Single(new[] { new NvidiaOverClock(0), JsonConvert.DeserializeObject<NvidiaOverClock>("{}") }.Distinct());
        }

        [Fact]
        public void AmdSmartDownClockStepsAZeroHashGpuDownToItsFloor()
        {
            using (var form = App.LogIn())
            {
                var c = form.sellavio;
                // The RX 5700 XT rig's GPU2 has no hashrate; every GPU saved at core 1040, mem 750.
                c.SetAmdOverClock(1003, JsonConvert.SerializeObject(Enumerable.Range(0, 6).Select(i => new AmdOverClock(i, 1040, 850, 7, 750, 900, 1, 80))));
                form.Query();
                // 1006 is selected too. Its GPUs all read zero hashrate, so it is reported as
                // needing no down-clock rather than stepped.
                form.SelectIds(1003, 1006);
                // Only GPU2 changes, and the other five keep the saved 1040/750.
                string[] Gpus(string gpu2) => Enumerable.Range(0, 6).Select(i => i == 2 ? gpu2 : "1040/750").ToArray();

                DownClock(form, false);
                Assert.Equal(Gpus("1015/600"), CoreMem(form, 1003)); // mem 650 → 600
                DownClock(form, false);
                Assert.Equal(Gpus("965/500"), CoreMem(form, 1003));  // mem 500 costs the core 25 more
                // Mem 400 → 500 would take the core under 1000: labelled instead. The automatic
                // loop then waits, and closing its dialog ends it.
                using (Ui.CloseProgress("设置了自动任务"))
                    DownClock(form, true);
                var log = c.Get<TextBox>("LogTextBox").Text;
                Assert.Contains("a01-02无法再降频了。", log);
                Assert.Contains("a02-01不需要降频。", log); // every GPU at zero
                Ui.Pump(700); // the loop sees the cancel before another dialog starts
                // The automatic run saved nothing further, so GPU2 stays at its floor of 965/500.
                Assert.Equal(Gpus("965/500"), CoreMem(form, 1003));
            }
        }

        private static Action<Form> Tick(params (string model, string mem, int core)[] ticks) => f =>
        {
            var tree = f.Get<TreeView>("ModelTreeView");
            foreach (TreeNode model in tree.Nodes)
                model.Checked = false;
            foreach (var (model, mem, core) in ticks)
            {
                // The model and memory texts must each match exactly one node, or Single throws.
                var node = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == model).Nodes.Cast<TreeNode>().Single(n => n.Text == mem);
                // The node is selected before the core is set, so the value goes to that entry. It
                // is then checked to be part of the OK result.
                tree.SelectedNode = node;
                f.Get<AmdOverclockControl>("ocControl").CoreClock.Value = core;
                node.Checked = true;
            }
            f.DialogResult = DialogResult.OK;
        };

        private static Action<Form> Nvidia(bool oneHigh, int clock, int mem, int fan, int plimit) => f =>
        {
            var n = (NvidiaBatchOverclockForm)f;
            n.OneHigh.Checked = oneHigh;
            n.Clock.Value = clock;
            n.Mem.Value = mem;
            n.Fan.Value = fan;
            n.Plimit.Value = plimit;
            f.DialogResult = DialogResult.OK;
        };

        private static void DownClock(MainForm form, bool auto)
        {
            using (new Modals(f =>
            {
                var d = (AmdSuperFrequencyDownForm)f;
                d.AutoCheckBox.Checked = auto;
                d.AutoUpDown.Value = 1;
                f.DialogResult = DialogResult.OK;
            }))
                form.Raise("AmdSuperFrequencyDownMenuItem_Click");
        }

        /// <summary>
        /// The rig's saved overclock, read back from the console.
        /// </summary>
        private static MinerInfo Saved(MainForm form, int id)
        {
            // A fresh MinerInfo holding only the ID, so every setting it has afterwards was read
            // back from the console.
            var miner = new MinerInfo("") { MinersID = id };
            Assert.True(Ui.InDialog(form.sellavio, () => form.sellavio.GetOverClockTaskAsync(miner, false).Result));
            return miner;
        }

        private static string[] Nv(MainForm form, int id) =>
            (Saved(form, id).Nvidia_OC.Nvidia_Single_OC ?? new NvidiaOverClock[0]).Select(o => $"{o.CLOCK},{o.MEM},{o.FAN},{o.PLIMIT}").ToArray();

        private static string[] CoreMem(MainForm form, int id) =>
            Saved(form, id).Amd_OC.Amd_Single_OC.Select(o => $"{o.CORE_CLOCK}/{o.MEM_CLOCK}").ToArray();

        private static string OverclockLog() =>
            string.Join("\n", Directory.GetFiles(Path.Combine("log", DateTime.Now.ToString("yyyyMMdd"), "OverClock"), "*.log").Select(File.ReadAllText));
    }
}

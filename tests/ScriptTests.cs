/*
 * Checks how AutoScript builds, describes, summarises, shuffles, clones and migrates its steps
 * against a sound list made by Host.Join. Step descriptions cite their target by its 1-based
 * place, so a step on the third item reads "3. Launcher", and a run-script step cites the other
 * script's place among the list's scripts. Validate returns true for a step with a fault, which is
 * why a well-formed script must have no step that validates true. Migration moves a legacy
 * schedule held in a non-public field into the public schedule fields of both script and step. A
 * later call leaves those fields alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Sollemex.DXSound;
using Sollemex.UtilsBase;
using Sollemex.Utils;
using Xunit;

namespace Sollemex.Tests
{
    public class ScriptTests
    {
        [Fact]
        public void WritesPlayStepsForAllItemsAndSummarisesThem()
        {
            AutoScript other = new AutoScript { Name = "Other" };
            SoundItem runOther = new SoundItem { ItemType = SoundItem.TYPE_RUNSCRIPT, ScriptId = other.Id2 };
            SoundItem launcher = new SoundItem { Name = "Launcher", ItemType = SoundItem.TYPE_EXTPROGRAM };
            SoundList list = Host.Join(Host.Item("/cues/Bell.wav"), runOther, launcher);
            // The other script is added to the list so that the run-script step can resolve its
            // ScriptId to a name.
            list.AddScripts(new List<AutoScript> { other });

            AutoScript script = new AutoScript();
            // One step is made per item, and its command follows the item type: audio gives Play,
            // a run-script item gives Run Script and an external program gives Start ExtProgram.
            script.AddPlayStepsForAllSoundItems(list.soundItems, new AutoStep());

            Assert.Equal(new[] { AutoScript.CMD_PLAY, AutoScript.CMD_RUN_SCRIPT, AutoScript.CMD_START_EXTPROGRAM },
                         script.Steps.Select(s => s.Cmd).ToArray());
            // Descriptions end with a trailing space, which these exact matches pin.
            Assert.Equal("Play (1. Bell) ", script.Steps[0].GetDescription());
            Assert.Equal("Run Script (1. Other) ", script.Steps[1].GetDescription());
            Assert.Equal("Start ExtProgram (3. Launcher) ", script.Steps[2].GetDescription());
            Assert.DoesNotContain(script.Steps, s => s.Validate());

            string summary = script.GetSummary().ToString();
            // A script given no name is summarised as "1. Script".
            Assert.StartsWith("Script: 1. Script", summary);
            Assert.Contains("1. Play (1. Bell)", summary);
            Assert.Contains("3. Start ExtProgram (3. Launcher)", summary);
        }

        [Fact]
        public void StepsThatPointAtMissingItemsShowTheBadReference()
        {
            // The joined list holds only Bell, so ids 4242, 4343 and 4444 match nothing and the
            // steps show their bad-reference text.
            Host.Join(Host.Item("/cues/Bell.wav"));
            AutoStep play = new AutoStep { Cmd = AutoScript.CMD_PLAY, ItemId = 4242 };
            AutoStep run = new AutoStep { Cmd = AutoScript.CMD_RUN_SCRIPT, ItemId = 4343 };
            AutoStep program = new AutoStep { Cmd = AutoScript.CMD_START_EXTPROGRAM, ItemId = 4444 };
            AutoStep delay = new AutoStep { Cmd = AutoScript.CMD_DELAY, StartAtOffset = 5000 };

            Assert.True(play.Validate());
            // The error index a faulty play step reports is pinned at 2.
            Assert.Equal(2, play.ErrorIndex);
            Assert.Equal("Play " + SSUtils.TargetIdBadRefErrorString(4242), play.GetDescription());
            Assert.Equal("Run Script " + SSUtils.TargetIdBadRefErrorString(4343), run.GetDescription());
            // An external-program step with a missing target gets a fixed "Error: Not found."
            // rather than the id-based text.
            Assert.Equal("Start ExtProgram Error: Not found.", program.GetDescription());
            Assert.False(delay.Validate());
            // StartAtOffset 5000 is shown as ":05.0", so the offset is read as milliseconds.
            Assert.Equal("Delay :05.0", delay.GetDescription());
        }

        [Fact]
        public void TheSummaryNamesEachOptionOfTheScript()
        {
            Host.Join();
            AutoScript script = new AutoScript { Description = "Pre-show", Repeat = 3, IsOffsetRepeating = true, IsShuffleOnRun = true };
            script.IsIntervalAnnouncements = true;
            script.ScheduleObj = new Schedule();
            script.IsScheduled = true;
            string summary = script.GetSummary().ToString();

            Assert.Contains("Scheduled: Start ", summary);
            Assert.Contains("Description: Pre-show", summary);
            Assert.Contains("Repeat: 3 times.", summary);
            // No offset or interval is set here, so the "5:00.0" offset and the 5 min interval are
            // the defaults the summary prints.
            Assert.Contains("Repeats after Offset: 5:00.0", summary);
            Assert.Contains("Shuffle steps when run: True.", summary);
            Assert.Contains("Play steps are Interval Announcements: True.", summary);
            Assert.Contains("Interval: 5 min", summary);
            Assert.Contains("Empty. No Steps.", summary);

            script.Loop = true;
            script.IsStandardAnnouncements = true;
            summary = script.GetSummary().ToString();
            Assert.Contains("Loop continously.", summary);
            // Once Loop is set, the loop line replaces the repeat count in the summary.
            Assert.DoesNotContain("Repeat: 3 times.", summary);
            Assert.Contains("Play steps are Standard Announcements: True.", summary);
        }

        [Fact]
        public void ShuffleAndCloneKeepTheStepsButNotTheirIdentity()
        {
            AutoScript script = new AutoScript();
            List<AutoStep> steps = Enumerable.Range(1, 20).Select(i => new AutoStep { ItemId = i }).ToList();
            script.Steps = new List<AutoStep>(steps);
            script.ScheduleObj = new Schedule();

            script.ShuffleSteps();
            Assert.Equal(20, script.Steps.Count);
            // Shuffling may reorder the steps but must keep each ItemId from 1 to 20 exactly once.
            Assert.Equal(Enumerable.Range(1, 20), script.Steps.Select(s => s.ItemId).OrderBy(i => i));

            AutoScript clone = (AutoScript)script.Clone();
            clone.Steps[0].ItemId = 99;
            clone.ScheduleObj.StartTime = DateTime.MinValue;
            // Edits to the clone's steps and schedule must not reach the source, so both are deep
            // copies, and the clone receives its own Id2.
            Assert.NotEqual(99, script.Steps[0].ItemId);
            Assert.NotEqual(DateTime.MinValue, script.ScheduleObj.StartTime);
            Assert.NotEqual(script.Id2, clone.Id2);
        }

        [Fact]
        public void OldSchedulesMoveIntoTheNewFieldsOnce()
        {
            ScheduleDateTime old = new ScheduleDateTime { StartAtOffset = 3000, OffsetRepeat = true, IsOffsetTimed = true };
            AutoStep step = new AutoStep();
            // The legacy schedule can only be planted through reflection, since scheduleTime is a
            // non-public field on both AutoStep and AutoScript.
            typeof(AutoStep).GetField("scheduleTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(step, old);
            AutoScript script = new AutoScript();
            script.Steps.Add(step);
            typeof(AutoScript).GetField("scheduleTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(script, old);

            script.MigrateOldSchedules();

            Assert.Equal(old.StartDateTime, script.ScheduleObj.StartTime);
            Assert.Equal(old.EndDateTime, step.ScheduleObj.EndDate);
            Assert.Equal(3000, step.StartAtOffset);
            Assert.True(step.IsOffsetTimed);
            Assert.True(step.OffsetRepeat);
            // The old offset timing and repeat flags carry over to the step, while IsScheduled
            // stays false.
            Assert.False(step.IsScheduled);

            step.IsOffsetTimed = false;
            // A second migration must not copy the old schedule back over the cleared flag.
            script.MigrateOldSchedules();
            Assert.False(step.IsOffsetTimed);
            Assert.Null(AutoScript.MigrateScheduleObj(null));
        }
    }
}

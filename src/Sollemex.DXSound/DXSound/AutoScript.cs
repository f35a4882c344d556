/*
 * Holds a named, ordered list of AutoStep commands and the settings for running them: schedule,
 * repeat, loop and offset, shuffle, announcement flags and interval time. Most setters that change
 * script content call ChangedObjTasks, so lastUpdate tracks the latest edit. Clone makes an
 * independent copy with a new Id2 and cloned steps. MigrateOldSchedules turns the legacy
 * ScheduleDateTime into a Schedule and passes the call on to each step.
 * AddPlayStepsForAllSoundItems and ShuffleSteps build and reorder the step list, and GetSchedule
 * and GetSummary render the script as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;

using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSoundBase;

namespace Sollemex.DXSound {
  [Serializable]
  public class AutoScript : ICloneable, IIdentify {
    #region Constructors and Destructors
    /// <summary>
    /// Each new script gets a fresh Id2 from SSUtils and takes its interval from the static default
    /// in force at construction, so changing IntervalTimeDefault later leaves existing scripts
    /// untouched; the 300000 field initializer is overwritten here.
    /// </summary>
    public AutoScript() {
      steps = new List<AutoStep>();
      id2 = SSUtils.GetStandardIdInt();
      intervalTime = intervalTimeDefault;
    }
    #endregion

    #region Data Members
    // Standard Fields
    int intervalTime = 300000; // (every 5 minutes -- old scheduler)
    static int intervalTimeDefault = 300000; // (every 5 minutes -- old scheduler)

    /// <summary>
    /// Stamped by ChangedObjTasks and reset by Clone; it starts at the construction time.
    /// </summary>
    DateTime lastUpdate = DateTime.Now;

    Schedule schedule;
    string scheduleId = "";
    /// <summary>
    /// Legacy schedule form; MigrateOldSchedules converts it into schedule and then clears it.
    /// </summary>
    ScheduleDateTime scheduleTime;
    bool isScheduled;

    bool isTempScript;

    bool isOffsetRepeating;
    int repeatOffset = 300000;
    bool loop;
    int repeat = 1;
    /// <summary>
    /// Bit set behind IsIntervalAnnouncements, IsInsertAnnouncements and IsStandardAnnouncements,
    /// which use MASK_BIT entries 1, 2 and 3 of SSUtils respectively.
    /// </summary>
    uint anncmentFlags;
    bool isShuffleOnRun;

    string name = "Script";
    string description = "";

    int index;
    int id2;
    int id;
    List<AutoStep> steps;

    // Enumerations -------
    public static string[] ScriptCmdNames = { "Play", "Run Script", "Delay", "Stop Script",
                                              "Clear Announcements", "Start ExtProgram"};
    /// <summary>
    /// Static, so it turns descriptions in GetSummary on or off for every script at once.
    /// </summary>
    static bool includeDescInSummary = true;

    /// <summary>
    /// Each command value equals the position of its name in ScriptCmdNames, e.g. CMD_DELAY 2 is
    /// "Delay".
    /// </summary>
    public const int CMD_PLAY = 0;
    public const int CMD_RUN_SCRIPT = 1;
    public const int CMD_DELAY = 2;
    public const int CMD_STOP_SCRIPT = 3;
    public const int CMD_CLEAR_ANNOUNCEMENTS = 4;
    public const int CMD_START_EXTPROGRAM = 5;
    #endregion

    #region Properties
    public static int IntervalTimeDefault {
      get { return intervalTimeDefault; }
      set { intervalTimeDefault = value; }
    }
    public int IntervalTime {
      get { return intervalTime; }
      set { intervalTime = value; }
    }
    public DateTime LastUpdate {
      get { return lastUpdate; }
      set { lastUpdate = value; }
    }
    public static bool IncludeDescInSummary {
      get { return includeDescInSummary; }
      set { includeDescInSummary = value; }
    }
    /// <summary>
    /// Setters here that change script content call ChangedObjTasks to stamp lastUpdate;
    /// IntervalTime, IsTempScript, IsOffsetRepeating, RepeatOffset, Loop, Index, Id2, Id and Text
    /// do not.
    /// </summary>
    public Schedule ScheduleObj {
      get { return schedule; }
      set {
        schedule = value;
        ChangedObjTasks();
      }
    }
    public bool IsScheduled {
      get { return isScheduled; }
      set {
        isScheduled = value;
        ChangedObjTasks();
      }
    }
    public bool IsTempScript {
      get { return isTempScript; }
      set { isTempScript = value; }
    }
    public bool IsOffsetRepeating {
      get { return isOffsetRepeating; }
      set { isOffsetRepeating = value; }
    }
    public int RepeatOffset {
      get { return repeatOffset; }
      set { repeatOffset = value; }
    }
    public bool Loop {
      get { return loop; }
      set { loop = value; }
    }
    public int Repeat {
      get { return repeat; }
      set {
        repeat = value;
        ChangedObjTasks();
      }
    }
    public bool IsIntervalAnnouncements {
      get { return SSUtils.IsBitSet(anncmentFlags, SSUtils.MASK_BIT[1]); }
      set { anncmentFlags = SSUtils.BitFlagSetExclusive(anncmentFlags, SSUtils.MASK_BIT[1], value); ChangedObjTasks(); }
    }
    public bool IsInsertAnnouncements {
      get { return SSUtils.IsBitSet(anncmentFlags, SSUtils.MASK_BIT[2]); }
      set { anncmentFlags = SSUtils.BitFlagSetExclusive(anncmentFlags, SSUtils.MASK_BIT[2], value); ChangedObjTasks(); }
    }
    public bool IsStandardAnnouncements {
      get { return SSUtils.IsBitSet(anncmentFlags, SSUtils.MASK_BIT[3]); }
      set { anncmentFlags = SSUtils.BitFlagSetExclusive(anncmentFlags, SSUtils.MASK_BIT[3], value); ChangedObjTasks(); }
    }
    public bool IsShuffleOnRun {
      get { return isShuffleOnRun; }
      set {
        isShuffleOnRun = value;
        ChangedObjTasks();
      }
    }

    public int Index {
      get { return index; }
      set { index = value; }
    }
    public int Id2 {
      get { return id2; }
      set { id2 = value; }
    }
    public int Id {
      get { return id; }
      set { id = value; }
    }
    /// <summary>
    /// Text and Name share the name field, but only the Name setter stamps lastUpdate.
    /// </summary>
    public string Text {
      get { return name; }
      set { name = value; }
    }
    public string Name {
      get { return name; }
      set { name = value; ChangedObjTasks(); }
    }
    public string Description {
      get { return description; }
      set { description = value; ChangedObjTasks(); }
    }
    /// <summary>
    /// Replacing the whole list stamps lastUpdate, but adding to or editing the returned list does
    /// not.
    /// </summary>
    public List<AutoStep> Steps {
      get { return steps; }
      set { steps = value; ChangedObjTasks(); }
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Copies only the start and end of a legacy ScheduleDateTime into a new Schedule; null input
    /// gives null.
    /// </summary>
    public static Schedule MigrateScheduleObj(ScheduleDateTime aScheduleDateTime) {
      Schedule aSchedule = null;
      if (aScheduleDateTime != null) {
        aSchedule = new Schedule();
        aSchedule.EndDate = aScheduleDateTime.EndDateTime;
        aSchedule.StartTime = aScheduleDateTime.StartDateTime;
      }
      return aSchedule;
    }

    /// <summary>
    /// Converts scheduleTime into schedule and nulls it, so a second call will not overwrite a
    /// schedule set since; then every step migrates, and a null scheduleId becomes an empty string.
    /// </summary>
    public bool MigrateOldSchedules() {
      bool migrateOk = false;

      if (scheduleTime != null) {
        schedule = MigrateScheduleObj(scheduleTime);
        scheduleTime = null;
      }
      foreach (AutoStep aAutoStep in steps) {
        aAutoStep.MigrateOldSchedules();
      }
      if (scheduleId == null) { scheduleId = ""; }
      return migrateOk;
    }



    /// <summary>
    /// Builds a 1-based label from the zero-based index: index 0 and name "Intro" give "1. Intro",
    /// or "1. Intro Id: 42" when SoundDXManager.ShowIds is on and Id2 is 42.
    /// </summary>
    public override string ToString() {
      string idStr = "";
      if (SoundDXManager.ShowIds) {
        idStr = " Id: " + id2.ToString();
      }
      return (index + 1).ToString() + ". " + name + idStr;
    }

    public void ChangedObjTasks() {
      lastUpdate = DateTime.Now;
    }
    /// <summary>
    /// MemberwiseClone copies every field; the copy then gets a new Id2, its own cloned Schedule
    /// and a new list of cloned steps, so editing the copy's steps leaves the source's intact.
    /// Assigning through ScheduleObj stamps lastUpdate, which is set to now again at the end.
    /// </summary>
    public object Clone() {
      AutoScript cloneObj = (AutoScript)this.MemberwiseClone();
      cloneObj.Id2 = SSUtils.GetStandardIdInt();

      if (schedule != null) {
        cloneObj.ScheduleObj = (Schedule)this.ScheduleObj.Clone();
      }
      List<AutoStep> newSteps = new List<AutoStep>();
      cloneObj.steps = newSteps;
      AutoStep newStep;
      foreach (AutoStep aAutoStep in steps) {
        newStep = (AutoStep)aAutoStep.Clone();
        newSteps.Add(newStep);
      }
      cloneObj.lastUpdate = DateTime.Now;
      return cloneObj;
    }

    public void ShuffleSteps() {
      AutoStep autoStep;
      ArrayList sortArray = new ArrayList();
      ArraySorter arraySorter;

      // ArraySorter's sort settings are static, so they are set here before the wrappers are built
      // and sorted.
      ArraySorter.IsAscendingSort = true;
      ArraySorter.SortType = (int)(ArraySorter.SortTypes.ST_INTEGER);
      int ndx = 0;
      long randomInt = 0;
      // Each step is wrapped with its original position and a random number from
      // SSUtils.GetRandomInt.
      foreach (AutoStep aAutoStep in steps) {
        randomInt = SSUtils.GetRandomInt();
        arraySorter = new ArraySorter(aAutoStep, ndx, randomInt);
        sortArray.Add(arraySorter);
        ndx++;
      }

      sortArray.Sort();

      // Writes the sorted steps back into the same list in place, so the list object and its count
      // stay the same; an empty list is left as it was.
      for (int i = 0; i < sortArray.Count; i++) {
        arraySorter = (ArraySorter)sortArray[i];
        autoStep = (AutoStep)arraySorter.ObjectPointer;
        steps[i] = autoStep;
      }
    }

    /// <summary>
    /// Appends one step per matching item, cloning defaultAutoStep each time so the new steps share
    /// no state with it or each other; items of other types add nothing.
    /// </summary>
    public void AddPlayStepsForAllSoundItems(List<SoundItem> soundItems, AutoStep defaultAutoStep) {
      AutoStep soundItemAutoStep;
      // All new steps are added at the end of the current steps collection.
        foreach (SoundItem aSoundItem in soundItems) {
        if (aSoundItem.ItemType == SoundItem.TYPE_SOUNDITEM) {
          soundItemAutoStep = (AutoStep)defaultAutoStep.Clone();
          soundItemAutoStep.Cmd = CMD_PLAY;
          soundItemAutoStep.ItemId = aSoundItem.Id2;
          steps.Add(soundItemAutoStep);
        }
        // Run-script items point the step at the item's ScriptId rather than its own Id2.
        if (aSoundItem.ItemType == SoundItem.TYPE_RUNSCRIPT) {
          soundItemAutoStep = (AutoStep)defaultAutoStep.Clone();
          soundItemAutoStep.Cmd = CMD_RUN_SCRIPT;
          soundItemAutoStep.ItemId = aSoundItem.ScriptId; // (for Auto only).
          steps.Add(soundItemAutoStep);
        }
        if (aSoundItem.ItemType == SoundItem.TYPE_EXTPROGRAM) {
          soundItemAutoStep = (AutoStep)defaultAutoStep.Clone();
          soundItemAutoStep.Cmd = CMD_START_EXTPROGRAM;
          soundItemAutoStep.ItemId = aSoundItem.Id2;
          steps.Add(soundItemAutoStep);
        }
      }
      // steps.Add does not stamp lastUpdate, so it is done once here after all additions, even
      // when no item matched.
      ChangedObjTasks();
    }

    /// <summary>
    /// Reads schedule only when IsScheduled is true, so a scheduled script needs a Schedule set.
    /// </summary>
    public string GetSchedule() {
      string scheduled = "";
      if (IsScheduled) {
        scheduled = "Scheduled: " + schedule.GetDescription();
      }
      else {
        scheduled = "Not Scheduled.";
      }
      return scheduled;
    }
    /// <summary>
    /// Builds a report: a title line, then optional schedule, description, repeat, shuffle and
    /// announcement lines, each starting on a new line, then the numbered steps.
    /// </summary>
    public StringBuilder GetSummary() {
      StringBuilder summary = new StringBuilder();

      string text = "Script: " + ToString();
      summary.AppendLine(SSUtils.ParagraphTitle(text));

      if (IsScheduled) {
        text = SSUtils.crlf + SSUtils.crlf + "Scheduled: " + schedule.GetDescription();
        summary.Append(text);
      }
      if (includeDescInSummary && (description != "")) {
        text = SSUtils.crlf + "Description: " + description;
        summary.Append(text);
      }
      // Loop outranks the count: with loop false and repeat 3 the line reads "Repeat: 3 times.",
      // with loop true it reads "Loop continously." whatever repeat is; the offset line can appear
      // only in this branch.
      if ((repeat > 1) | loop) {
        if (loop) {
          text = SSUtils.crlf + "Loop continously.";
        }
        else {
          text = SSUtils.crlf + "Repeat: " + repeat.ToString() + " times.";
        }
        summary.Append(text);
        if (isOffsetRepeating) {
          text = SSUtils.crlf + "Repeats after Offset: " + SSUtils.GetFormattedTime(repeatOffset, SoundDXManager.DisplayMilliPrecision, PositionDisplayFormat.Terse);
          summary.Append(text);
        }
      }
      if (isShuffleOnRun) {
        text = SSUtils.crlf + "Shuffle steps when run: True.";
        summary.Append(text);
      }
      if (IsInsertAnnouncements) {
        text = SSUtils.crlf + "Play steps are Insert Announcements: True.";
        summary.Append(text);

      }
      if (IsIntervalAnnouncements) {
        text = SSUtils.crlf + "Play steps are Interval Announcements: True.";
        summary.Append(text);

        // The interval in milliseconds is formatted through TimeSpanMod, e.g. the 300000 default
        // is five minutes.
        TimeSpanMod timespanMod = new TimeSpanMod(0);
        timespanMod.SetTime(intervalTime);
        string formattedTime = timespanMod.ToString();

        text = SSUtils.crlf + "Interval: " + formattedTime;
        summary.Append(text);

      }
      if (IsStandardAnnouncements) {
        text = SSUtils.crlf + "Play steps are Standard Announcements: True.";
        summary.Append(text);
      }

      text = SSUtils.crlf + SSUtils.crlf + "Steps: ";
      summary.AppendLine(text);

      // Steps are numbered from 1; an empty list gives the "Steps:" header followed by "Empty. No
      // Steps.".
      int ndx = 1;
      foreach (AutoStep anAutoStep in steps) {
        summary.AppendLine(ndx.ToString() + ". " + anAutoStep.GetDescription());
        ndx++;
      }
      if (steps.Count == 0) {
        text = SSUtils.crlf + SSUtils.crlf + "Empty. No Steps.";
        summary.Append(text);
      }

      return summary;
    }
    #endregion
  }
}

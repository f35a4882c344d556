/*
 * Holds one step of an automation script: a command code, the id of the sound or script it
 * targets, and timing settings kept as bits in flagsTimerType plus a Schedule and an offset.
 * Validate looks the target id up in SoundDXManager.ReferenceSoundList and records the result in
 * errorIndex. GetDescription calls Validate first, then builds display text from the command name,
 * the target, the timing and, if switched on, the output group. MigrateOldSchedules turns a legacy
 * ScheduleDateTime into these fields, and ScheduleDateTime is that legacy form.
 */
using System;
using System.Xml.Serialization;

using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSoundBase;

namespace Sollemex.DXSound
{
	/// <summary>
	/// Step commands, with the values of AutoScript's CMD_ constants. StartTimeScript matches none
	/// of them.
	/// </summary>
	public enum Command
	{
		PlaySoundOneShot = AutoScript.CMD_PLAY,
		ExecScript = AutoScript.CMD_RUN_SCRIPT,
		StartTimeTimeline = AutoScript.CMD_DELAY,
		PluginAction = AutoScript.CMD_START_EXTPROGRAM,
		StartTimeScript = 6
	}

	[Serializable()]
	public class AutoStep
	{
		/// <summary>
		/// Indexed by errorIndex; Validate only ever stores 0 when the target resolves or 2 when it
		/// does not.
		/// </summary>
		static public String[] ValidationErrors = new String[] {"Ok.", "Step out of bounds.", "Invalid Id Reference."};

		/// <summary>
		/// Appended to the output group text when this step overrides the sound's own output group
		/// index.
		/// </summary>
		const string OVERRIDE = " (override)";

		/// <summary>
		/// Bits of flagsTimerType; NotTimed is the absence of every bit rather than a bit of its
		/// own.
		/// </summary>
		public const int MASK_NotTimed = 0x0;
		public const int MASK_OffsetTimed = 0x2;
		public const int MASK_ScheduleTimed = 0x4;
		public const int MASK_OffsetRepeat = 0x8;

		/// <summary>
		/// Legacy timing object; MigrateOldSchedules copies it into the fields below and then sets
		/// it to null.
		/// </summary>
		ScheduleDateTime scheduleTime;
		Schedule schedule;
		uint flagsTimerType;

		int cmd;
		int itemId;
		bool isPreemptive = false;

		int outputGroupIndex;
		bool outputGroupIndexOverride = false;
		/// <summary>
		/// Static, so one switch governs the output text in every step's description.
		/// </summary>
		static bool showOutputInAutostepDesc = false;

		int startAtOffset;

		string scheduleId = "";

		/// <summary>
		/// 0 means no error; see ValidationErrors for the label of each value.
		/// </summary>
		int errorIndex;

		public AutoStep()
		{
		}

		/// <summary>
		/// Running it twice changes nothing more, because the first pass nulls scheduleTime and
		/// later passes only normalise scheduleId. Timing bits are set on top of the current
		/// flagsTimerType rather than replacing it.
		/// </summary>
		public bool MigrateOldSchedules()
		{
			bool migrated = false;
			// v4 migration to v5 time/schedule
			if (scheduleTime != null)
			{
				schedule = AutoScript.MigrateScheduleObj(scheduleTime);
				startAtOffset = scheduleTime.StartAtOffset;
				OffsetRepeat = scheduleTime.OffsetRepeat;
				IsScheduled = scheduleTime.IsScheduleTimed;
				IsOffsetTimed = scheduleTime.IsOffsetTimed;

				scheduleTime = null;
			}

			// Keeps scheduleId non-null after migration.
			if (scheduleId == null) 
			{
				scheduleId = "";
			}

			return migrated;
		}

		// This should be called when propping editLists.  And as needed.
		public bool Validate()
		{
			// Reset first, so a reference that has since been fixed clears the old error; commands
			// other than PlaySoundOneShot and ExecScript therefore end with errorIndex 0.
			errorIndex = 0;

			if (cmd == (int)Command.PlaySoundOneShot)
			{
				SoundItem si = SoundDXManager.ReferenceSoundList.SoundItemFindById(ItemId);
				if (si == null)
				{
					errorIndex = 2;
				}
			}

			if (cmd == (int)Command.ExecScript)
			{
				int index = SoundDXManager.ReferenceSoundList.GetScriptIndex(ItemId);
				if (index == SoundList.NOT_FOUND)
				{
					errorIndex = 2;
				}
			}

			// True means the target id did not resolve in the reference sound list.
			return HasError;
		}

		public Schedule ScheduleObj
		{
			set { schedule = value; }
			get { return schedule; }
		}

		/// <summary>
		/// Assumes schedule is non-null whenever IsScheduled is set.
		/// </summary>
		public string GetSchedule()
		{
			string descr = "";

			if (IsScheduled)
			{
				descr = "Scheduled: " + schedule.GetDescription();
			}
			else
			{
				descr = "Not Scheduled.";
			}

			return descr;
		}

		public string GetDescription()
		{
			// cmd indexes ScriptCmdNames directly, so it must lie within that array's range; each
			// branch below appends to this name and its trailing space.
			string s = AutoScript.ScriptCmdNames[this.cmd] + " ";
			// Reaches the result only in the PluginAction branch, when the sound lookup returns
			// null; the other branches overwrite or leave out itemDescr.
			String itemDescr = "Error: Not found.";
			String timeDescr = "";
			String outputDescr = "";

			// Refreshes errorIndex against the current reference lists before any branch below
			// tests HasError.
			Validate();

			// Example: a StartTimeTimeline step gives its command name, a space, then
			// startAtOffset in the terse time format, with no item text.
			if (cmd == (int)Command.StartTimeTimeline)
			{
				itemDescr = "";
				timeDescr = timeDescr + SSUtils.GetFormattedTime(startAtOffset, SoundDXManager.DisplayMilliPrecision, PositionDisplayFormat.Terse);
				s = s + timeDescr;
			}
			
			// StartTimeScript shows only its offset settings; its schedule is not described here.
			if (cmd == (int)Command.StartTimeScript)
			{
				itemDescr = "";
				if (IsOffsetTimed)
				{
					timeDescr = timeDescr + ", Offset: " + SSUtils.GetFormattedTime(startAtOffset, SoundDXManager.DisplayMilliPrecision, PositionDisplayFormat.Terse);
					if (OffsetRepeat)
					{
						timeDescr += ", Auto Reset";
					}
				}
				s = s + timeDescr;
			}

			if (cmd == (int)Command.PlaySoundOneShot)
			{
				// If there is an Error flag don't call method that might pop error
				if (HasError)
				{
					itemDescr = SSUtils.TargetIdBadRefErrorString(ItemId);
				}
				else
				{
					// Not null here, since Validate just ran the same lookup and would have set
					// the error.
					SoundItem tempSI = SoundDXManager.ReferenceSoundList.SoundItemFindById(ItemId);
					itemDescr = "(" + tempSI.ToString() + ") ";
					if (IsScheduled) 
					{
						timeDescr = timeDescr + ", Sched: " + ScheduleObj.GetDescription();
					}
					if (IsOffsetTimed)
					{
						timeDescr = timeDescr + ", Offset: " + SSUtils.GetFormattedTime(startAtOffset, SoundDXManager.DisplayMilliPrecision, PositionDisplayFormat.Terse);
						if (OffsetRepeat)
						{
							timeDescr += ", Auto Reset";
						}
					}

					// Example: with the switch on, a sound using output group 2 whose step
					// overrides it to 3 shows ", Output 3 (override)"; without the override it
					// shows ", Output 2".
					if (showOutputInAutostepDesc && tempSI.UseOutputGroup)
					{
						if (outputGroupIndexOverride)
						{
							outputDescr = outputDescr + ", Output " + outputGroupIndex.ToString() + OVERRIDE;
						}
						else
						{
							outputDescr = outputDescr + ", Output " + tempSI.OutputGroupIndex.ToString();
						}
					}
				}
				s = s + itemDescr + timeDescr + outputDescr;
			}

			if (cmd == (int)Command.ExecScript)
			{
				int index;
				AutoScript tempAS;

				// If there is an Error flag don't call method that might pop error
				if (HasError)
				{
					itemDescr = SSUtils.TargetIdBadRefErrorString(ItemId);
				}
				else
				{
					index = SoundDXManager.ReferenceSoundList.GetScriptIndex(ItemId);
					// index is not NOT_FOUND here, because Validate just ran the same lookup.
					tempAS = SoundDXManager.ReferenceSoundList.autoScripts[index];
					itemDescr = "(" + tempAS.ToString( ) + ") ";
					if (IsScheduled)
					{
						timeDescr = timeDescr + ", Sched: " + ScheduleObj.GetDescription();
					}
					if (IsOffsetTimed)
					{
						timeDescr = timeDescr + ", Offset: " + SSUtils.GetFormattedTime(startAtOffset, SoundDXManager.DisplayMilliPrecision, PositionDisplayFormat.Terse);
						if (OffsetRepeat)
						{
							timeDescr += ", Auto Reset";
						}
					}
				}
				s = s + itemDescr + timeDescr;
			}

			if (cmd == (int)Command.PluginAction)
			{
				// If there is an Error flag don't call method that might pop error
				if (HasError)
				{
					itemDescr = SSUtils.TargetIdBadRefErrorString(ItemId);
				}
				else
				{
					SoundItem tempSI = SoundDXManager.ReferenceSoundList.SoundItemFindById(ItemId);

					if (tempSI != null)
					{
						itemDescr = "(" + tempSI.ToString() + ") ";

						// PluginAction uses the shared helper, while the branches above build the
						// same schedule and offset text inline.
						timeDescr += GetTimeSettingText();
					}
				}
				s = s + itemDescr + timeDescr;
			}


			return s;
		}

		/// <summary>
		/// Returns either "" or text starting with ", ", so it can follow an item description
		/// directly; ScheduleObj must be set when IsScheduled is true.
		/// </summary>
		public string GetTimeSettingText( )
		{
			string timeDescr = "";

			if (IsScheduled)
			{
				timeDescr = timeDescr + ", Sched: " + ScheduleObj.GetDescription();
			}
			if (IsOffsetTimed)
			{
				timeDescr = timeDescr + ", Offset: " + SSUtils.GetFormattedTime(startAtOffset, SoundDXManager.DisplayMilliPrecision, PositionDisplayFormat.Terse);
				if (OffsetRepeat)
				{
					timeDescr += ", Auto Reset";
				}
			}

			return timeDescr;
		}

		/// <summary>
		/// Setting true clears every timer bit, OffsetRepeat included, and setting false changes
		/// nothing; reads true only when no bit is set.
		/// </summary>
		public bool IsNotTimed
		{
			set { if( value == true ) flagsTimerType = MASK_NotTimed; }
			get { if (flagsTimerType == MASK_NotTimed) return true; else return false; }
		}

		/// <summary>
		/// Each of these flags owns one bit of flagsTimerType, so a step can be offset timed and
		/// scheduled at once.
		/// </summary>
		public bool IsOffsetTimed
		{
			set { flagsTimerType = SSUtils.BitFlagSet(flagsTimerType, MASK_OffsetTimed, value); }
			get { return SSUtils.IsBitSet(flagsTimerType, MASK_OffsetTimed); }
		}

		public bool IsScheduled
		{
			set { flagsTimerType = SSUtils.BitFlagSet(flagsTimerType, MASK_ScheduleTimed, value); }
			get { return SSUtils.IsBitSet(flagsTimerType, MASK_ScheduleTimed); }
		}

		public bool OffsetRepeat
		{
			set { flagsTimerType = SSUtils.BitFlagSet(flagsTimerType, MASK_OffsetRepeat, value); }
			get { return SSUtils.IsBitSet(flagsTimerType, MASK_OffsetRepeat); }
		}

		public int Cmd
		{
			set { cmd = value; }
			get { return cmd; }
		}

		public int ItemId
		{
			set { itemId = value; }
			get { return itemId; }
		}

		public bool IsPreemptive
		{
			set { isPreemptive = value; }
			get { return isPreemptive; }
		}

		public int OutputGroupIndex
		{
			set { outputGroupIndex = value; }
			get { return outputGroupIndex; }
		}

		public bool OutputGroupIndexOverride
		{
			set { outputGroupIndexOverride = value; }
			get { return outputGroupIndexOverride; }
		}

		public static bool ShowOutputInAutostepDesc
		{
			set { showOutputInAutostepDesc = value; }
			get { return showOutputInAutostepDesc; }
		}

		public int StartAtOffset
		{
			set { startAtOffset = value; }
			get { return startAtOffset; }
		}

		public int ErrorIndex
		{
			set { errorIndex = value; }
			get { return errorIndex; }
		}

		public bool HasError
		{
			get 
			{
				if (errorIndex == 0)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// MemberwiseClone copies the value fields; schedule is cloned so the copy can change its
		/// schedule alone, while other references such as scheduleTime stay shared.
		/// </summary>
		public object Clone()
		{
			// Create the new object.
			AutoStep aStepCopy = (AutoStep)this.MemberwiseClone();
			if( schedule != null )
				aStepCopy.schedule = (Schedule)schedule.Clone();
			return aStepCopy;
		}

		public override String ToString()
		{
			return this.GetDescription();
		}
	}

	/// <summary>
	/// Legacy timing settings read by AutoStep.MigrateOldSchedules; start and end both start at
	/// construction time, and the constructor moves the end fifty years later.
	/// </summary>
	[Serializable()]
	public class ScheduleDateTime
	{
		DateTime startDateTime = new DateTime(System.DateTime.Now.Ticks);
		DateTime endDateTime = new DateTime(System.DateTime.Now.Ticks);

		/// <summary>
		/// Timer type values match AutoStep's MASK_ constants of the same meaning.
		/// </summary>
		public const uint NotTimed = 0x0;
		public const uint OffsetTimed = 0x2;
		public const uint ScheduleTimed = 0x4;

		public const uint Daily = 0x1;
		public const uint Weekly = 0x2;
		public const uint MonthlyByDay = 0x4;
		public const uint MonthlyByDate = 0x8;
		public const uint Yearly = 0x10;

		public const uint EveryDay = 0x1;
		public const uint Monday = 0x2;
		public const uint Tuesday = 0x4;
		public const uint Wednesday = 0x8;
		public const uint Thursday = 0x10;
		public const uint Friday = 0x20;
		public const uint Saturday = 0x40;
		public const uint Sunday = 0x80;

		int startAtOffset;
		int repeatNumber = 1;
		int repeatInterval = 1000;

		uint flagsTimerType;
		uint flagsFrequencyType;
		uint flagsFreqSelected;
		uint flagsFreqSelected2;
		uint flagsExceptions;
		uint flagsMisc;

		public ScheduleDateTime()
		{
			endDateTime = endDateTime.AddYears(50);
		}


		public System.DateTime StartDateTime
		{
			set{startDateTime = value;}
			get{return startDateTime;}
		}

		public System.DateTime EndDateTime
		{
			set{endDateTime = value;}
			get{return endDateTime;}
		}

		public int StartAtOffset
		{
			set{startAtOffset = value;}
			get{return startAtOffset;}
		}

		public int RepeatNumber
		{
			set{repeatNumber = value;}
			get{return repeatNumber;}
		}

		public int RepeatInterval
		{
			set{repeatInterval = value;}
			get{return repeatInterval;}
		}

		/// <summary>
		/// Unlike AutoStep, OffsetRepeat lives in flagsMisc, not in flagsTimerType.
		/// </summary>
		public bool OffsetRepeat
		{
			set { flagsMisc = SSUtils.BitFlagSet(flagsMisc, SSUtils.MASK_BIT[1], value); }
			get { return SSUtils.IsBitSet(flagsMisc, SSUtils.MASK_BIT[1]); }
		}

		// TIMER TYPE properties

		public bool IsNotTimed
		{
			set {if( value == true ) flagsTimerType = NotTimed;}
			get {if (flagsTimerType == NotTimed) return true; else return false;}
		}

		public bool IsOffsetTimed
		{
			set {flagsTimerType = SSUtils.BitFlagSet(flagsTimerType, SSUtils.MASK_BIT[1], value);}
			get {return SSUtils.IsBitSet(flagsTimerType, SSUtils.MASK_BIT[1]);}
		}

		public bool IsScheduleTimed
		{
			set {flagsTimerType = SSUtils.BitFlagSet(flagsTimerType, SSUtils.MASK_BIT[2], value);}
			get {return SSUtils.IsBitSet(flagsTimerType, SSUtils.MASK_BIT[2]);}
		}

		/// <summary>
		/// A plain memberwise copy; every field is a value type, so nothing is shared with the
		/// original.
		/// </summary>
		public object Clone()
		{
			// Create the new object.
			return (ScheduleDateTime)this.MemberwiseClone();
		}

		public override String ToString()
		{
			// Shows only the start's time of day, formatted for the current culture.
			return this.StartDateTime.ToLongTimeString();
		}
	}
}

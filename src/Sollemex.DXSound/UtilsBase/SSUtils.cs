using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

using Sollemex.Utils;

namespace Sollemex.UtilsBase
{
    /// <summary>
    /// Shared helpers: bit flags, ids, time text, media types, file and list look-ups.
    /// </summary>
    public static class SSUtils
    {
        public delegate void DelegateNoParameters();

        #region Constants and Tables

        public const string crlf = "\r\n";

        /// <summary>
        /// MASK_BIT[i] is bit i, so MASK_BIT[1] is 0x2 and MASK_BIT[2] is 0x4.
        /// </summary>
        public static readonly uint[] MASK_BIT = new uint[] { 0x1, 0x2, 0x4, 0x8, 0x10, 0x20 };

        /// <summary>
        /// Indexed by AudioDriverType.
        /// </summary>
        public static string[] audioDriverNames = new string[] { "MediaPlayer", "NAudio" };

        /// <summary>
        /// Extensions without the dot.
        /// </summary>
        public static string[] mediaTypeWave = new string[] { "WAV", "WAVE" };

        /// <summary>
        /// The types SecondaryBufferNA.CreateInputStream opens.
        /// </summary>
        public static string[] mediaTypeNAudio = new string[] { "MP3", "WMA", "WAV", "WAVE", "AIFF", "AIF" };

        /// <summary>
        /// The NAudio types and the other audio types the MediaPlayer plays.
        /// </summary>
        public static string[] mediaTypeAudio = new string[]
            { "MP3", "WMA", "WAV", "WAVE", "AIFF", "AIF", "AIFC", "M4A", "AAC", "ADT", "ADTS",
              "MP2", "MPA", "MID", "MIDI", "RMI", "AU", "SND", "ASF" };

        /// <summary>
        /// Empty until the host sets it.
        /// </summary>
        public static string cide = "";

        /// <summary>
        /// The user's application-data folder for the program that hosts this library.
        /// </summary>
        public static string appUserAppDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            HostProgramName());

        #endregion

        private static readonly Random random = new Random();
        private static readonly HashSet<int> issuedIds = new HashSet<int>();

        #region Bit Flags

        public static bool IsBitSet(uint flags, uint mask)
        {
            return (flags & mask) != 0;
        }

        public static uint BitFlagSet(uint flags, uint mask, bool on)
        {
            if (on)
                return flags | mask;
            return flags & ~mask;
        }

        /// <summary>
        /// Setting a bit leaves it the only one set, so the flags stand for one state at a time.
        /// Clearing clears that bit alone.
        /// </summary>
        public static uint BitFlagSetExclusive(uint flags, uint mask, bool on)
        {
            if (on)
                return mask;
            return flags & ~mask;
        }

        #endregion

        #region Ids and Random Numbers

        /// <summary>
        /// A positive id not handed out before in this process; never 0.
        /// </summary>
        public static int GetStandardIdInt()
        {
            lock (random)
            {
                int id;
                do
                {
                    id = random.Next(1, int.MaxValue);
                } while (!issuedIds.Add(id));
                return id;
            }
        }

        public static int GetRandomInt()
        {
            lock (random)
            {
                return random.Next();
            }
        }

        #endregion

        #region Text

        public static string ParagraphTitle(string title)
        {
            return title + crlf + new string('-', title.Length);
        }

        public static string SectionHeading(string heading)
        {
            string bar = new string('=', heading.Length + 4);
            return bar + crlf + "  " + heading.ToUpper() + crlf + bar;
        }

        public static string TargetIdBadRefErrorString(int id)
        {
            return "Error: Bad reference, target Id " + id.ToString() + " not found.";
        }

        public static string GetFormattedTime(int millisecs, int milliPrecision, int format)
        {
            return GetFormattedTime(new TimeSpan((long)millisecs * TimeSpanMod.OneMilliSecInSystemTicks),
                                    milliPrecision, format);
        }

        /// <summary>
        /// Terse, the one format the callers use: hours and minutes only when not zero, seconds
        /// always as two digits after a colon, then milliPrecision digits of the fraction. For
        /// example 65.3 s with precision 1 gives "1:05.3" and 3725 s gives "1:02:05".
        /// </summary>
        public static string GetFormattedTime(TimeSpan time, int milliPrecision, int format)
        {
            StringBuilder sb = new StringBuilder();
            int hours = (int)time.TotalHours;

            if (hours != 0)
                sb.Append(hours.ToString() + ":" + time.Minutes.ToString("00"));
            else if (time.Minutes != 0)
                sb.Append(time.Minutes.ToString());

            sb.Append(":" + time.Seconds.ToString("00"));

            int digits = Math.Min(milliPrecision, 3);
            if (digits > 0)
            {
                int fraction = time.Milliseconds / (int)Math.Pow(10, 3 - digits);
                sb.Append("." + fraction.ToString(new string('0', digits)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// One line per public readable property of the type: its name and value, indented by
        /// numberOfTabs tabs.
        /// </summary>
        public static StringBuilder GetPropertyNamesValuesFromObject(Type type, object obj, int numberOfTabs)
        {
            StringBuilder sb = new StringBuilder();
            string tabs = new string('\t', Math.Max(numberOfTabs, 0));

            foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                    continue;

                object value = prop.GetValue(obj, null);
                sb.AppendLine(tabs + prop.Name + ": " + (value == null ? "" : value.ToString()));
            }

            return sb;
        }

        #endregion

        #region Lists and Arrays

        public static int IndexOfStringInArray(string[] array, string value, bool ignoreCase)
        {
            if (array == null || value == null)
                return -1;

            for (int i = 0; i < array.Length; i++)
            {
                if (string.Compare(array[i], value, ignoreCase) == 0)
                    return i;
            }
            return -1;
        }

        public static int IndexOfStringInList(List<string> list, string value, bool ignoreCase)
        {
            if (list == null)
                return -1;

            return IndexOfStringInArray(list.ToArray(), value, ignoreCase);
        }

        public static int FindIntMatch(int[] array, int value)
        {
            return Array.IndexOf(array, value);
        }

        public static List<T> CloneGenericList<T>(List<T> listToClone) where T : ICloneable
        {
            List<T> clonedList = new List<T>();
            foreach (T item in listToClone)
            {
                clonedList.Add((T)item.Clone());
            }
            return clonedList;
        }

        #endregion

        #region Files

        public static string FileExtRemoveDot(string ext)
        {
            if (ext == null)
                return "";
            return ext.StartsWith(".") ? ext.Substring(1) : ext;
        }

        public static string FileGetExtensionNoDot(string fileName)
        {
            if (fileName == null)
                return "";
            return FileExtRemoveDot(Path.GetExtension(fileName));
        }

        public static bool FileMediaTypeIsAudio(string fileName)
        {
            return IndexOfStringInArray(mediaTypeAudio, FileGetExtensionNoDot(fileName), true) != -1;
        }

        /// <summary>
        /// With fullPath set, a path that is not rooted counts as missing.
        /// </summary>
        public static bool FileExists(string fileName, bool fullPath)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            if (fullPath && !Path.IsPathRooted(fileName))
                return false;
            return File.Exists(fileName);
        }

        public static ArrayList ReadTextFile(string fileName)
        {
            return new ArrayList(File.ReadAllLines(fileName));
        }

        #endregion

        #region System

        public static bool IsOSWindowsVistaOrHigher
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
            }
        }

        /// <summary>
        /// Fade step per pulse: rate is the share of the range crossed per second, in percent.
        /// Speed 10 on range 1000 at 10 ticks a second gives 10 a pulse, at least 1.
        /// </summary>
        public static int CalcStepForOneSecRangeTraversal(int clockTicksPerSec, int range, int rate)
        {
            int step = range * rate / 100 / Math.Max(clockTicksPerSec, 1);
            return Math.Max(step, 1);
        }

        private static string HostProgramName()
        {
            Assembly host = Assembly.GetEntryAssembly() ?? typeof(SSUtils).Assembly;
            return host.GetName().Name;
        }

        #endregion
    }
}

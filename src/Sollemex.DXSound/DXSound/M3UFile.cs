/*
 * Reads an M3U playlist into absolute paths of existing audio files and reports the outcome as a
 * ReadStatus. Read clears its state, checks the extension before checking that the file exists,
 * then skips blank and '#' lines. It resolves each remaining line against the playlist's folder
 * and keeps it only if the file exists and SSUtils classes it as audio. Each call replaces status
 * and SoundFiles, so one instance can be reused for several playlists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;

using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.UILib;
using Sollemex.DXSoundBase;


namespace DXSound
{
    public class M3UFile
    {
        public enum ReadStatus
        {
            NotInitialized = 0,
            FileNotFound,
            FileTypeNotM3U,
            NoSoundFilesInList,
            Ok
        }

        /// <summary>
        /// Holds the result of the last Read and stays NotInitialized until Read is called.
        /// </summary>
        private ReadStatus _status = ReadStatus.NotInitialized;
        public ReadStatus status
        {
            get { return _status; }
        }

        public string[] SoundFiles = null;
        /// <summary>
        /// Indexed by the ReadStatus value, so the five strings must stay in enum order;
        /// errorMessages[(int)ReadStatus.FileNotFound] gives the second entry.
        /// </summary>
        public string[] errorMessages = new string[] 
        {
            "!File was not initialized",
            "Specified filename not found.",
            "File is not an M3U (MP3) playlist type.",
            "There are no sound files in this list.",
            "Ok",
        };

        public M3UFile() { }

        public ReadStatus Read(string filename)
        {
            // Cleared first so a failed call never leaves the previous playlist's files visible.
            _status = ReadStatus.NotInitialized;
            SoundFiles = null;
            List<string> strList = new List<string>();
            
            string fileExt = SSUtils.FileGetExtensionNoDot(filename);
            fileExt = fileExt.ToUpper();

            // The upper-cased extension must equal "M3U" exactly, so "a.m3u" passes but an M3U8
            // extension is rejected before the disk is touched.
            if (fileExt != "M3U")
            {
                _status = ReadStatus.FileTypeNotM3U;
                return _status;
            }

            if (!File.Exists(filename))
            {
                _status = ReadStatus.FileNotFound;
                return _status;
            }

            string m3uFileDir = System.IO.Path.GetDirectoryName(filename);
            string m3uFileObjPathName = "";

            ArrayList contents = SSUtils.ReadTextFile(filename);

            string lstEl = "";
            foreach (object o in contents)
            {
                lstEl = o.ToString().Trim();
                if (lstEl == "")
                    continue;
                if (lstEl.IndexOf("#") == 0)
                    continue;


                // Relative entries are resolved against the playlist's folder, not the working
                // directory; Combine returns absolute entries unchanged. A line that is no path,
                // such as a stream URL, is dropped like a missing file.
                try
                {
                    m3uFileObjPathName =
                        Path.GetFullPath(System.IO.Path.Combine(m3uFileDir, lstEl));
                }
                catch (Exception)
                {
                    continue;
                }

                if (File.Exists(m3uFileObjPathName))
                {
                    if (SSUtils.FileMediaTypeIsAudio(m3uFileObjPathName))
                        strList.Add(m3uFileObjPathName);
                }

            }

            // SoundFiles is assigned only on Ok, so for every other status it stays null.
            if (strList.Count == 0)
                _status = ReadStatus.NoSoundFilesInList;
            else
            {
                _status = ReadStatus.Ok;
                SoundFiles = strList.ToArray<string>();
            }

            return _status;
        }
    }
}

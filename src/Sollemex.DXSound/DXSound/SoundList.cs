/*
 * Holds a whole show: sound items, auto-scripts, playlists, a default sound item, category names
 * and identifying fields. The Add methods rename each incoming entry to be unique before appending
 * it. Lookups scan by Id2 and return -1, null or a message string on a miss. MigrationCheck
 * compares the stored versionRel with the running version and repairs null fields when they
 * differ. Clone deep-copies items, scripts, the default item and category names, and keeps item
 * and script Id2 values so references by id still resolve in the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.CLib;
using Sollemex.CLibBase;
using Sollemex.DXSoundBase;


namespace Sollemex.DXSound
{
    [Serializable]
    public class SoundList
    {
        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Setting YPos also refreshes the text copy yLoc; XPos below does the same for xLoc.
        /// </summary>
        public int YPos
        {
            get { return yPos; }
            set { yPos = value; yLoc = yPos.ToString(); }
        }

        public int XPos
        {
            get { return xPos; }
            set { xPos = value; xLoc = xPos.ToString(); }
        }

        /// <summary>
        /// Filled from SSUtils.cide on first read, so a plain read can change the field.
        /// </summary>
        public string Cide
        {
            get 
            { 
                if (cide == null)
                {
                    cide = SSUtils.cide;    
                }
                return cide; 
            }
            set 
            { 
                cide = value; 
            }
        }

        public string Owner
        {
            get 
            {
                return owner; 
            }
            set 
            { 
                owner = value; 

                string hostName = CUtils.Ch(XPos.ToString(), HashType.Tiny);
                string key = CUtils.Gbck(hostName);
                owner = CUtils.Ec(owner, key);

            }
        }

        /// <summary>
        /// Like Markers, the getter creates the object when the field is null and never returns
        /// null.
        /// </summary>
        public SoundItem DefaultSoundItem
        {
            get 
            { 
                if (defaultSoundItem == null) {defaultSoundItem = new SoundItem();}
                return defaultSoundItem; 
            }
            set { defaultSoundItem = value; }
        }

        public int StartupScriptId
        {
            get { return startupScriptId; }
            set { startupScriptId = value; }
        }

        public string UiContext
        {
            get { return uiContext; }
            set { uiContext = value; }
        }


        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

 
        DateTime lastUpdate = DateTime.Now;

        public string versionRel = "0.0";

        public string[] categoryNames;

        int id = 1761749465;

        int yPos = 2050985707;

        int xPos = 1067227045;

        string owner = "Unknown";

        string uiContext = "";

        string cide;

        private SoundItem defaultSoundItem;

        int startupScriptId;

        public List<AutoScript> autoScripts;

        public List<SoundItem> soundItems;

        public List<PlayList> playLists = new List<PlayList>();


        /// <summary>
        /// Category names are copied so that later edits here leave the manager's shared array
        /// unchanged; versionRel is stamped with the running version.
        /// </summary>
        public SoundList()
        {
            soundItems = new List<SoundItem>();
            defaultSoundItem = new SoundItem();
            autoScripts = new List<AutoScript>();

            versionRel = new VersionRelease(null).ToString();

            categoryNames = (string[])SoundDXManager.categoryNames.Clone();

            XPos = SSUtils.GetRandomInt();
            YPos = SSUtils.GetRandomInt();
            id = SSUtils.GetStandardIdInt();


            string hostName = Cide;
            string tempHostName = CUtils.Ch(XPos.ToString(), HashType.Tiny);
            string key = CUtils.Gbck(tempHostName);
            string newCide = CUtils.Ec(" ", key);
            uiContext = newCide;
        }


        internal const int NOT_FOUND = -1;


        private string name = "Sound List";

        string description = "";
        string yLoc = "2050985707";
        string xLoc = "1067227045";

        #region Utilities

        /// <summary>
        /// Each name is checked against the current list, including items added earlier in the same
        /// call, before the item is appended. Items are stored by reference, not copied; scripts
        /// and playlists below follow the same pattern.
        /// </summary>
        public void AddSoundItems(List<SoundItem> soundItemsToAdd)
        {
            foreach (SoundItem si in soundItemsToAdd)
            {

                si.Name = Sollemex.Utils.Identify.NameGetUnique<SoundItem>(si.Name, soundItems);
                soundItems.Add(si);
            }
        }

        public void AddScripts(List<AutoScript> scriptsToAdd)
        {

            foreach (AutoScript script in scriptsToAdd)
            {

                script.Name = Sollemex.Utils.Identify.NameGetUnique<AutoScript>(script.Name, autoScripts);

                autoScripts.Add(script);
            }
        }

        public void AddPlayLists(List<PlayList> playListsToAdd)
        {
            foreach (PlayList pl in playListsToAdd)
            {
                pl.Name = Sollemex.Utils.Identify.NameGetUnique<PlayList>(pl.Name, playLists);

                playLists.Add(pl);
            }
        }


        /// <summary>
        /// Returns the text "Not Found" rather than null when no item has the id.
        /// </summary>
        public static string SoundItemNameFindById(SoundList aSoundList, int aSoundItemId)
        {
            string name = "Not Found";
            foreach (SoundItem si in aSoundList.soundItems)
            {
                if (si.Id2 == aSoundItemId)
                {
                    name = si.Name;
                    break;
                }
            }

            return name;
        }

        /// <summary>
        /// The position is counted alongside the foreach; returns -1 when no item matches.
        /// </summary>
        public int SoundItemFindIndexById(int aSoundItemId)
        {
            int index = NOT_FOUND;
            int count = 0;
            foreach (SoundItem si in soundItems)
            {
                if (si.Id2 == aSoundItemId)
                {
                    index = count;
                    break;
                }
                count++;
            }
            return index;
        }

        public SoundItem SoundItemFindById(int aSoundItemId)
        {
            SoundItem s = null;

            foreach (SoundItem si in soundItems)
            {
                if (si.Id2 == aSoundItemId)
                {
                    s = si;
                    break;
                }
            }

            return s;
        }

        public AutoScript ScriptFindById(int aAutoScriptId)
        {
            AutoScript s = null;

            foreach (AutoScript script in autoScripts)
            {
                if (script.Id2 == aAutoScriptId)
                {
                    s = script;
                    break;
                }
            }

            return s;
        }

        private int GetV2Postion(int oldPostion, int oldBufferLen, TimeSpan newDuration)
        {
            double ratio = (double)oldPostion / oldBufferLen;

            double newPos = ratio * newDuration.TotalMilliseconds;
            return (int)newPos;
        }

        public void InitNullValues()
        {
            if (playLists == null) {playLists = new List<PlayList>();}


            // Reading Cide fills the field from SSUtils when it is still null.
            string hostName = Cide;
        }

        /// <summary>
        /// Any difference, older or newer, counts as a migration, and a null version is treated as
        /// "0.0". Returns true when the stored version has been rewritten to the running one.
        /// </summary>
        public bool MigrationCheck()
        {
            bool hadToMigrate = false;

            if (versionRel == null)
            {
                versionRel = "0.0";
            }

            VersionRelease thisVersion = new VersionRelease(null);
            VersionRelease fileVersion = new VersionRelease(versionRel);

            if (fileVersion.CompareTo(thisVersion) != 0)
            {
                InitNullValues();
                hadToMigrate = true;
                versionRel = thisVersion.ToString();

            }

            return hadToMigrate;
        }


        /// <summary>
        /// Searches with wraparound: it starts at startIndex, steps forward, returns to 0 past the
        /// end, and examines each item once because the foreach runs Count times. With 5 items and
        /// start 3 it checks 3, 4, 0, 1, 2. startIndex must lie in 0 to Count-1. Returns the first
        /// matching index or -1.
        /// </summary>
        public int FindInSoundList(string theFindString, int startIndex, SoundListFindType findType)
        {
            bool found = false;

            int index = startIndex;
            string sample = "";

            string theFind = theFindString;

            if (soundItems.Count == 0) return NOT_FOUND;

            // In case-insensitive mode both the search text and each sample are upper-cased before
            // comparing.
            if (!SoundDXManager.FindIsCaseSensitive)
            {
                theFind = theFind.ToUpper();
            }

            foreach (SoundItem thisSoundItem in soundItems)
            {
                SoundItem theSoundItem = soundItems[index];

                // For a findType not handled below, the sample stays a single space.
                sample = " ";
                if (findType == SoundListFindType.Name)
                {
                    sample = theSoundItem.Name;
                }
                if (findType == SoundListFindType.Description)
                {
                    sample = theSoundItem.Description;
                }
                if (findType == SoundListFindType.Filename)
                {
                    sample = theSoundItem.SoundFile;
                    // Only the file-name part is compared, so folder names in the path never
                    // match.
                    sample = Path.GetFileName(sample);
                }


                if (!SoundDXManager.FindIsCaseSensitive)
                {
                    sample = sample.ToUpper();
                }

                if ((sample.IndexOf(theFind)) != NOT_FOUND)
                {
                    found = true;
                    break;
                }
                else
                {
                    index++;
                    if (index > (soundItems.Count - 1)) { index = 0; }
                }

            }

            if (!found)
            {
                return NOT_FOUND;
            }
            else
            {
                return index;
            }
        }


        /// <summary>
        /// Items and scripts keep their original Id2 through the list clone helpers, while the
        /// default item copy gets a fresh Id2 from SoundItem.Clone. lastUpdate is reset to now.
        /// </summary>
        public object Clone()
        {
            SoundList clone = (SoundList)this.MemberwiseClone();

            clone.soundItems = SoundItemsListClone();

            clone.autoScripts = AutoScriptsListClone();

            clone.defaultSoundItem = (SoundItem)this.defaultSoundItem.Clone();

            clone.categoryNames = (string[])this.categoryNames.Clone();

            clone.lastUpdate = DateTime.Now;

            // Reading Cide makes sure the copy's field is filled.
            string hostName = clone.Cide;


            return clone;
        }


        public List<AutoScript> AutoScriptsListClone()
        {
            AutoScript clonedItem = null;
            List<AutoScript> clonedList = new List<AutoScript>();

            foreach (AutoScript script in this.autoScripts)
            {
                clonedItem = (AutoScript)script.Clone();
                // Id2 is copied back from the source so that id references into the cloned list
                // resolve to the matching copies.
                clonedItem.Id2 = script.Id2;
                clonedList.Add(clonedItem);
            }
            return clonedList;

        }


        public List<SoundItem> SoundItemsListClone()
        {
            SoundItem clonedItem = null;
            List<SoundItem> clonedList = new List<SoundItem>();

            foreach (SoundItem si in this.soundItems)
            {
                clonedItem = (SoundItem)si.Clone();
                // SoundItem.Clone assigns a new Id2, so the original is restored here.
                clonedItem.Id2 = si.Id2;
                clonedList.Add(clonedItem);
            }
            return clonedList;

        }


        /// <summary>
        /// Returns the live list, not a copy; changes made through it affect this SoundList.
        /// </summary>
        public List<SoundItem> GetSoundItemList()
        {
            return soundItems;
        }

        /// <summary>
        /// Indexes at or past the end fall back to category 0, so with 3 names an index of 7
        /// returns names[0]; a negative index throws.
        /// </summary>
        public string GetCategoryName(int nameIdx)
        {
            int idx = nameIdx;
            if (idx >= categoryNames.Length)
            {
                idx = 0;
            }

            return categoryNames[idx];
        }


        /// <summary>
        /// Sets each item's Index to its list position; call after reordering so the numbering in
        /// SoundItem.ToString matches the order.
        /// </summary>
        public void SoundItemsReindex()
        {
            int counter = 0;
            foreach (SoundItem aSoundItem in soundItems)
            {
                aSoundItem.Index = counter;
                counter++;
            }
        }

        public string[] GetSoundItemNames()
        {
            string[] nextNames = new string[soundItems.Count];

            int index = 0;
            foreach (SoundItem si in soundItems)
            {
                nextNames[index] = si.Name;
                index++;
            }
            return nextNames;
        }

        /// <summary>
        /// A missing id yields an error text from SSUtils instead of null.
        /// </summary>
        public string GetScriptName(int scriptId)
        {
            string name = "";
            int scriptIndex = GetScriptIndex(scriptId);

            if (scriptIndex != NOT_FOUND)
            {
                name = autoScripts[scriptIndex].Name;
            }
            else
            {
                name = "Script Not Found, " + SSUtils.TargetIdBadRefErrorString(scriptId);
            }
            return name;
        }

        public int GetScriptIndex(int scriptId)
        {
            int result = NOT_FOUND;
            int theIndex = 0;
            foreach (AutoScript script in autoScripts)
            {
                if (script.Id2 == scriptId)
                {
                    result = theIndex;
                    break;
                }
                theIndex++;
            }

            return result;
        }

        public string[] GetAutoScriptNames()
        {
            string[] nextNames = new string[autoScripts.Count];

            int index = 0;
            foreach (AutoScript script in autoScripts)
            {
                nextNames[index] = script.Name;
                index++;
            }
            return nextNames;
        }

        /// <summary>
        /// Stores the given list as is, with no copy, reindexing or name check.
        /// </summary>
        public void SetSoundItemList(List<SoundItem> theList)
        {
            soundItems = theList;
        }

        public override string ToString()
        {
            return name;
        }

        #endregion
    }




}

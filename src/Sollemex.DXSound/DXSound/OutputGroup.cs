/*
 * Describes a named, serializable group of output device indexes, with an id that is drawn on
 * construction and drawn again later if it is zero. The device list can be read back as a
 * comma-separated index string or as one description per device taken from SoundDXManager's device
 * list. Clone and CloneList make shallow copies of groups.
 */
using System;
using System.Collections.Generic;
using Sollemex.UILib;
using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSoundBase;

namespace Sollemex.DXSound
{
    [Serializable]
    public class OutputGroup: ITextString, IIdentify
    {
        [NonSerialized]
        private static string fileExtension = "OGRP";
        [NonSerialized]
        private static string nameDefault = "Output Group";
        /// <summary>
        /// Static, so the value is shared by every group in the process rather than stored per
        /// instance.
        /// </summary>
        public static string FileExtension
        {
            get { return OutputGroup.fileExtension; }
            set { OutputGroup.fileExtension = value; }
        }
        public static string NameDefault
        {
            get { return OutputGroup.nameDefault; }
            set { OutputGroup.nameDefault = value; }
        }

        #region Public Instance Constructors and Properties

        /// <summary>
        /// The field initializer's empty devices array is replaced here by a one-element array
        /// holding the default device, and the name embeds the id, e.g. id2 123 gives "Output Group
        /// 123".
        /// </summary>
        public OutputGroup()
        {
            devices = new int[1];
            devices[0] = SoundDXManager.DefaultDeviceIndex;
            id2 = SSUtils.GetStandardIdInt();
            name = "Output Group " + id2.ToString();
        }
        /// <summary>
        /// Each element is a device index that GetGroupDeviceNames looks up in
        /// SoundDXManager.DeviceAttrsListGet().
        /// </summary>
        public int[] devices = new int[0];
        /// <summary>
        /// Backing store for both Text and Name.
        /// </summary>
        string name = "Output Group";
        /// <summary>
        /// Name, no embedded Id.
        /// </summary>
        public string Text
        {
            get { return name; }
            set { name = value; }
        }
        private int index = 0;

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }
 
        private int id2 = 0;
        public int Id2
        {
            get 
            {
                // A zero id means none has been drawn yet; a new one is drawn and kept, so later
                // reads return the same value.
                if (id2 == 0)
                {
                    id2 = SSUtils.GetStandardIdInt();
                }
                return id2;
            }
            set { id2 = value; }
        }
        /// <summary>
        /// Name, no embedded Id.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Joins the indexes with commas and no trailing separator, e.g. {0, 2, 5} gives "0,2,5";
        /// an empty array gives "".
        /// </summary>
        public string GetGroupDeviceIndexes()
        {
            string wResult = "";
            int deviceIndex = 0;
            for (int i = 0; i < devices.Length; i++)
            {
                deviceIndex = devices[i];
                wResult += deviceIndex.ToString();
                if (i != (devices.Length - 1))
                {
                    wResult += ",";
                }
            }

            return wResult;
        }

        public string GetGroupDeviceNames()
        {
            string wResult = "";
            int deviceIndex = 0;
            List<DeviceAttrs> wDeviceAttrsList = SoundDXManager.DeviceAttrsListGet();
            for (int i = 0; i < devices.Length; i++)
            {
                deviceIndex = devices[i];
                // An index at or past the end of the device list gets a "Not found" line instead
                // of a description; every line ends with SSUtils.crlf.
                if (deviceIndex < wDeviceAttrsList.Count )
                {
                    wResult = wResult + wDeviceAttrsList[deviceIndex].ToString() + SSUtils.crlf;
                }
                else
                {
                    wResult += "Device " + deviceIndex.ToString() + " Not found." + SSUtils.crlf;
                }
            }
            return wResult;
        }

        public override string ToString()
        {
            return this.index.ToString() + " " + this.name;
        }
        #endregion Public Instance Constructors and Properties

 		/// <summary>
        /// Used to copy OutputGroup.
        /// </summary>
        public Object Clone()
        {
            // Shallow copy: the clone keeps the same id2 and refers to the same devices array as
            // the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Returns a new list with a clone of each group, in the same order.
        /// </summary>
        public static List<OutputGroup> CloneList(List<OutputGroup> listToClone)
        {
            List<OutputGroup> wNewList = new List<OutputGroup> ();
            foreach (OutputGroup wItem in listToClone)
            {
                wNewList.Add((OutputGroup)wItem.Clone());
            }
            return wNewList;
        }

    }
}

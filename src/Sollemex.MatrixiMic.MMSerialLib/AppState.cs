/*
 * Holds the application's user settings (window geometry, toolstrip layout, sound format and
 * latency, device and output-group selections, recent files and player options) as public fields
 * of a serializable object. A new instance gets a timestamped name and a random id, then
 * InitNullValues fills in null lists and zero or too-small values. MigrationCheck compares the
 * recorded release with the current one and, when they differ, reruns InitNullValues and records
 * the current release. Only null, zero or too-small values are replaced, so other stored settings
 * survive migration.
 */
using System;
using System.Collections.Generic;
using Sollemex.DXSound;
using Sollemex.UILib;
using System.Drawing;
using Sollemex.Utils;
using Sollemex.UtilsBase;
using System.Windows.Forms;

namespace Sollemex.MatrixiMic.MMSerialLib
{
   [Serializable]
   public class AppState : ICloneable
   {
      #region *** Constructors - Public ***
      public AppState()
      {
         // Overrides the "AppState" field initializer; the timestamp text follows the current
         // culture's date format.
         name = "AppState-" + DateTime.Now.ToString();
         outputGroups = new List<OutputGroup>();
         id = SSUtils.GetRandomInt();

         //initialize non-nullable values here
         InitNullValues();
      }

      #endregion Constructors

      #region *** Methods - Public ***

      public object Clone()
      {
         // Shallow copy: the clone shares the same lists and WaveFormatDef, so adding to a list
         // through the clone also changes the original.
         return MemberwiseClone();
      }

      /// <summary>
      /// Check/migrate old appState values to current
      /// If newly migrated/initialized, versionRel is updated with current release no.
      /// </summary>
      public void MigrationCheck()
      {
         // A missing release is treated as "0.0", so a state saved without one is migrated.
         if (versionRel == null)
            versionRel = "0.0";              

         VersionRelease currRel = new VersionRelease(null);
         VersionRelease recRel = new VersionRelease(this.versionRel);
         // Any difference triggers migration, whether the recorded release is older or newer;
         // equal releases skip it.
         if (recRel.CompareTo(currRel) != 0)
         {
            // Need to migrate
            InitNullValues();
            // Recording the current release makes later checks on the same release do nothing.
            versionRel = currRel.ToString();
         }
      }

      public void InitNullValues()
      {
         if (this.recentConfigFilename == null)
            this.recentConfigFilename = "";
         if (this.toolStripAttrsMain == null)
            this.toolStripAttrsMain = new List<ToolStripAttrs>();
         // Zero is treated as unset: 0 becomes 1, while any other value, even negative, is kept.
         if (this.playMultipler == 0)
            this.playMultipler = 1;
         // Enforces a minimum of six rows: a stored 3 becomes 6, and 8 stays 8.
         if (this.playlistShowNumItems < 6)
            this.playlistShowNumItems = 6;
         if (this.mruListMax == 0)
            this.mruListMax = 10;
         if (this.mruFilesList == null)
            this.mruFilesList = new List<string>();
         if (postDelayInMillisec == 0)
            postDelayInMillisec = 10000;         
         if (playMultipler == 0)
            playMultipler = 2;
         // The field initializer is 60, so a new instance keeps 60; only a stored zero becomes
         // 100.
         if (latency == 0)
            latency = 100;
         if (this.outputGroups == null)
            this.outputGroups = new List<OutputGroup>();

         if (deviceOrder == null)
            deviceOrder = new List<string>();

         if (this.deviceAttrsList == null)
            deviceAttrsList = new List<DeviceAttrs>();

         if (this.waveFormatDef == null)
            this.waveFormatDef = new WaveFormatDef();
      }

      #endregion Methods - Public
      #region *** Fields ***

      public String name = "AppState";
      public Size clientSize = new Size(620, 620);
      public int clientTop = 100;
      public int clientLeft = 100;
      public List<ToolStripAttrs> toolStripAttrsMain;
      public int logFileSize = 100000;
      public string versionRel = "0.0";
      public int splitterDistance = 120;
      public bool resetToolStripManager = true;
      public string recentConfigFilename = "";
      public bool showTooltips = true;
      public int id = 99;
            
      /// <summary>
      /// Static, so the value is shared by all instances rather than kept per state, and Clone does
      /// not copy it.
      /// </summary>
      public static int msgPersistInSecs = 10;
      public Size textEditorSize = new Size(488, 365);

      // Sound Settings
      public WaveFormatDef waveFormatDef = new WaveFormatDef();
      public int latency = 60;

      public bool useOutputGroup = true;
      public List<OutputGroup> outputGroups = new List<OutputGroup>();
      public string appUserDocsPath;

      // Device Selections
      public List<DeviceAttrs> deviceAttrsList = new List<DeviceAttrs>();

      public int selFormat = 99999;

      public bool setAccessibleShortcuts;

      public List<string> deviceOrder;

      // Device Output Selections
      public int currOutGrpIdx;

      // Receiver Device Selections
      public int captureDevIdx;
      public int selDevice;

      // Recent file list
      public List<string> mruFilesList = new List<string>();
      public int mruListMax = 10;
      public bool mruShowFileNameOnly;


      // Service Settings
      public bool isExpandedMic = true;
      public bool isExpandedPlay = true;
      public bool isExpandedRec = true;
      public bool isExpandedDevice = true;
      public bool playlistPanelShow = true;
      public bool useOppsSavePrompt = true;
      public bool appAllowEditMode = true;
      public bool prompt4PWOnShowModeChange = true;


      public int applyVolumeToDevIdx;
      public bool applyVolumeFromDevice;



      // Media Player Settings
      public int broadcastStopWaitInterval = 1500;
      public int closeWaitInterval = 1500;
      public int postDelayInMillisec = 10000;
      public bool isSingleItemPlayMode;
      public bool usePostDelay;
      public bool loopPlayer;
      public int playMultipler = 1;

      public int playlistShowNumItems = 6;
      public bool showPlaylistItemFullPath;
      public string recSaveFolder = "";

      public string uiContext = "";

      public string yLoc = "2050985707";
      public string xLoc = "1067227045";
      public int xPos = 1067227045;
      public int yPos = 2050985707;


      #endregion Fields
   }


}

/*
 * Holds one playlist's display settings and its cue buttons: a list of PlayerCtrl entries, a
 * DispAttrs block for each visual area, grid sizing and highlight modes, and special command keys.
 * The constructor fills the DispAttrs blocks with default names, texts and colors, and
 * InitNullValues can later restore any null reference member. GetSummary resolves each cue
 * button's target through SoundDXManager.ReferenceSoundList. Clone makes a copy with a new id and
 * its own display attributes. The static members give fallback image paths, the playlist file path
 * and a property listing built by reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sollemex.UILib;
using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSoundBase;

namespace Sollemex.DXSound
{
    [Serializable]
    public class PlayList : ICloneable, IIdentify
    {
        /// <summary>
        /// Static fields belong to the type, not to an instance, so this value and the default
        /// image paths are process-wide settings.
        /// </summary>
        [NonSerialized]
        private static string nameDefault = "PlayList";

        /// <summary>
        /// An empty value makes the matching static getter fall back to a file in the Image folder
        /// under the application's startup path.
        /// </summary>
        private static string defaultPlaybackBackImage = "";
        private static string defaultMarqueeImage = "";
        private static string defaultPlayerBackImage = "";
        private static string defaultButtonBackImage = "";

        /// <summary>
        /// Backing store for both Text and Name.
        /// </summary>
        private string name = "";

 #region Properties

        public static string NameDefault
        {
            get { return PlayList.nameDefault; }
            set { PlayList.nameDefault = value; }
        }

        /// <summary>
        /// Name, no embedded Id.
        /// </summary>
        public string Text
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Name, no embedded Id.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private int id2 = 0;
        public int Id2
        {
            get
            {
                // A zero id means none has been drawn yet; the constructor sets one, so this
                // branch only runs after Id2 has been set to 0.
                if (id2 == 0)
                {
                    id2 = SSUtils.GetStandardIdInt();
                }
                return id2;
            }
            set
            { id2 = value; }
        }

		    private bool useDefaultButtonBackImage = true;
        public bool UseDefaultButtonBackImage
        {
            get { return this.useDefaultButtonBackImage; }
            set { this.useDefaultButtonBackImage = value; }
        }
        private bool useDefaultPlayerBackImage = true;
        public bool UseDefaultPlayerBackImage
        {
            get { return this.useDefaultPlayerBackImage; }
            set { this.useDefaultPlayerBackImage = value; }
        }

        private bool useDefaultMarqueeImage = true;
        public bool UseDefaultMarqueeImage
        {
            get { return this.useDefaultMarqueeImage; }
            set { this.useDefaultMarqueeImage = value; }
        }

        private bool useDefaultPlaybackControls = true;
        public bool UseDefaultPlaybackControls
        {
            get { return this.useDefaultPlaybackControls; }
            set { this.useDefaultPlaybackControls = value; }
        }

		    private bool showPlaybackControls = true;
        public bool ShowPlaybackControls
        {
            get { return this.showPlaybackControls; }
            set { this.showPlaybackControls = value; }
        }

        private bool showButtonBackImage = true;
        public bool ShowButtonBackImage
        {
            get { return this.showButtonBackImage; }
            set { this.showButtonBackImage = value; }
        }
        private bool showPlayerBackImage = true;
        public bool ShowPlayerBackImage
        {
            get { return this.showPlayerBackImage; }
            set { this.showPlayerBackImage = value; }
        }
        private bool showMarqueeImage = true;
        public bool ShowMarqueeImage
        {
            get { return this.showMarqueeImage; }
            set { this.showMarqueeImage = value; }
        }

        private bool showTitle = true;
        public bool ShowTitle
        {
            get { return this.showTitle; }
            set { this.showTitle = value; }
        }
        private bool showDescription = true;
        public bool ShowDescription
        {
            get { return this.showDescription; }
            set { this.showDescription = value; }
        }

        private PlayerButtonSizeMode buttonSizeMode = PlayerButtonSizeMode.AutoSize_to_Text;

        public PlayerButtonSizeMode ButtonSizeMode
        {
            get { return this.buttonSizeMode; }
            set { this.buttonSizeMode = value; }
        }

        private PlayerColumnWidthMode columnWidthMode = PlayerColumnWidthMode.Size_to_Number_of_Columns;

        public PlayerColumnWidthMode ColumnWidthMode
        {
            get { return this.columnWidthMode; }
            set { this.columnWidthMode = value; }
        }
        PlayerRowHeightMode rowHeightMode = PlayerRowHeightMode.Size_to_Number_of_Rows;

        public PlayerRowHeightMode RowHeightMode
        {
            get { return this.rowHeightMode; }
            set { this.rowHeightMode = value; }
        }

        private TableLayoutPanelCellBorderStyle tableCellBorderStyle = TableLayoutPanelCellBorderStyle.None;
        public TableLayoutPanelCellBorderStyle TableCellBorderStyle
        {
            get { return this.tableCellBorderStyle; }
            set { this.tableCellBorderStyle = value; }
        }


        /// <summary>
        /// The default cell size matches the 64 by 32 button size set in the constructor.
        /// </summary>
        private Size tableCellSize = new Size(64, 32);
        public Size TableCellSize
        {
            get { return this.tableCellSize; }
            set { this.tableCellSize = value; }
        }

        private int rowsOfButtons = 3;
        /// <summary>
        /// The row property determines the number of rows in the layout of
        /// the player controls.
        /// </summary>
        public int RowsOfButtons
        {
            get { return this.rowsOfButtons; }
            set { this.rowsOfButtons = value; }
        }

        private int columnsOfButtons = 3;
        /// <summary>
        /// The ColumnsOfButtons property determines the number of columns in the
        /// layout of the player controls.
        /// </summary>
        public int ColumnsOfButtons
        {
            get { return this.columnsOfButtons; }
            set { this.columnsOfButtons = value; }
        }

        private bool addNumberToButtons = false;
        public bool AddNumberToButtons
        {
            get { return this.addNumberToButtons; }
            set { this.addNumberToButtons = value; }
        }

        private ColorGroup buttonSelectedColorDefault = new ColorGroup();

        public ColorGroup ButtonSelectedColorDefault
        {
            get { return this.buttonSelectedColorDefault; }
            set { this.buttonSelectedColorDefault = value; }
        }

        private PlayerSelectedButtonHighlight selectedButtonHighlight = PlayerSelectedButtonHighlight.Reverse_Video;

        public PlayerSelectedButtonHighlight SelectedButtonHighlight
        {
            get { return this.selectedButtonHighlight; }
            set { this.selectedButtonHighlight = value; }
        }

        private PlayerButtonDisplayStyle buttonDisplayStyle = PlayerButtonDisplayStyle.Text_Only;
        public PlayerButtonDisplayStyle ButtonDisplayStyle
        {
            get { return this.buttonDisplayStyle; }
            set { this.buttonDisplayStyle = value; }
        }

        /// <summary>
        /// Cue buttons; GetSummary numbers them in list order starting from 1 and looks up each
        /// one's Id as a sound item id.
        /// </summary>
        public List<PlayerCtrl> playerCtrls = new List<PlayerCtrl>();
        /// <summary>
        /// Attributes of the playlist Container Title Text
        /// </summary>
        public DispAttrs titleTextAttrs = new DispAttrs();
        /// <summary>
        /// Attributes of the playlist Container Description Text
        /// </summary>
        public DispAttrs descriptionAttrs = new DispAttrs();
        /// <summary>
        /// Attributes for the cue buttons; the constructor gives them a 64 by 32 size and a steel
        /// blue on white ColorGroup.
        /// </summary>
        public DispAttrs buttonAttrs = new DispAttrs();
        /// <summary>
        /// Attributes of the playlist Container Image
        /// </summary>
        public DispAttrs marqueeAttrs = new DispAttrs();
        /// <summary>
        /// Attributes of the playlist Page
        /// </summary>
        public DispAttrs playListAttrs = new DispAttrs();
        /// <summary>
        /// Attributes for the playback controls area, set to a transparent background by the
        /// constructor.
        /// </summary>
        public DispAttrs playbackControlsAttrs = new DispAttrs();
        /// <summary>
        /// Special command keys; Clone does not replace this list, so a copy refers to the same
        /// list as its source.
        /// </summary>
        public List<CommandKey> specialCmdKeysList = new List<CommandKey>();

 #endregion Properties

		    /*****************************************************************************
                                P u b l i c    M e t h o d s 
         *****************************************************************************/



        #region Public Methods

        public PlayList()
        {
            // The id is drawn here, so a new playlist has a nonzero Id2 without relying on the
            // getter's lazy path.
            this.id2 = SSUtils.GetStandardIdInt();
            playListAttrs.Name = "Player Background Attributes";
            playListAttrs.BackgroundImage = "";
            buttonAttrs.Name = "New Button Attributes";
            buttonAttrs.Size = new Size(64, 32);
            // Built fresh so each playlist gets its own ColorGroup instance rather than sharing
            // one.
            ColorGroup wCG = new ColorGroup();
            wCG.Color1 = Color.FromArgb(70,130,180);
            wCG.Color2 = Color.White;
            wCG.Name = "Steel Blue on White";
            buttonAttrs.Colors = wCG;
            titleTextAttrs.Name = "Title Text Attributes";
            titleTextAttrs.Text = "Playlist name";
            titleTextAttrs.AnchorStyle = System.Windows.Forms.AnchorStyles.None;
            titleTextAttrs.TransparentBack = true;
            descriptionAttrs.Name = "Description Text Attributes";
            descriptionAttrs.Text = "Push a button to hear audio.";
            descriptionAttrs.TransparentBack = true;
            marqueeAttrs.Name = "Marquee Image Attributes";
            marqueeAttrs.Image = "";
            marqueeAttrs.TransparentBack = true;
            playbackControlsAttrs.Name = "Playback Controls Attributes";
            playbackControlsAttrs.TransparentBack = true;
        }

        /// <summary>
        /// Replaces each of the nine reference members that is null with a new empty instance and
        /// leaves non-null ones untouched; name and the value-type settings are not checked. Clone
        /// dereferences all of these members and GetSummary reads playerCtrls, so calling this
        /// first keeps those calls from throwing NullReferenceException.
        /// </summary>
        public void InitNullValues()
        {
            if (this.titleTextAttrs == null)
            { this.titleTextAttrs = new DispAttrs(); }
            if (this.descriptionAttrs == null)
            { this.descriptionAttrs = new DispAttrs(); }
            if (this.buttonAttrs == null)
            {  this.buttonAttrs = new DispAttrs(); }
            if (this.marqueeAttrs == null)
            { this.marqueeAttrs = new DispAttrs(); }
            if (this.playListAttrs == null)
            { this.playListAttrs = new DispAttrs(); }
            if (this.playbackControlsAttrs == null)
            { this.playbackControlsAttrs = new DispAttrs(); }
            if (this.specialCmdKeysList == null)
            { this.specialCmdKeysList = new List<CommandKey>(); }
            if (this.playerCtrls == null)
            { this.playerCtrls = new List<PlayerCtrl>(); }
            if (this.buttonSelectedColorDefault == null)
            { this.buttonSelectedColorDefault = new ColorGroup(); }
        }

        /// <summary>
        /// Builds a title line from ToString and a blank line. It then adds either "Cue Buttons:"
        /// followed by one numbered line per cue button, or "No Cue Buttons." when the list is
        /// empty.
        /// </summary>
        public StringBuilder GetSummary()
        {
            string wSoundName = "";
            SoundItem wSI;
            StringBuilder wSB = new StringBuilder();
            string wLine = "";
            wSB.AppendLine(SSUtils.ParagraphTitle("Playlist: " + ToString()));
            wSB.AppendLine("");
            int i = 1;
            if (playerCtrls.Count > 0)
            {
                wSB.AppendLine("Cue Buttons:");
                foreach (PlayerCtrl wCtr in playerCtrls)
                {
                    // A cue button whose Id matches no sound item in the reference list gets
                    // SSUtils.TargetIdBadRefErrorString text instead of a sound name, so the
                    // summary still lists it.
                    wSI = SoundDXManager.ReferenceSoundList.SoundItemFindById(wCtr.Id);
                    if (wSI == null)
                    { wSoundName = SSUtils.TargetIdBadRefErrorString(wCtr.Id); }
                    else
                    { wSoundName = wSI.ToString(); }
                    // E.g. a first button named Intro whose target item prints as Bell yields "1.
                    // Intro, Target Sound Item: Bell".
                    wLine = i.ToString() + ". " + wCtr.Name
                        + ", Target Sound Item: " + wSoundName;
                    wSB.AppendLine(wLine);
                    i++;
                }
            }
            else { wSB.AppendLine("No Cue Buttons."); }
            return wSB;
        }


        /// <summary>
        /// Used to copy Playlist  when adding new playlist.
        /// </summary>
        public Object Clone()
        {
            // MemberwiseClone copies all fields shallowly. The lines below then give the copy a
            // new id and its own ColorGroup, DispAttrs and PlayerCtrl list, so editing these on
            // the copy does not change the source. Every member cloned here must be non-null or
            // the call throws.
            PlayList wNew = (PlayList)MemberwiseClone();
            // Without this line the copy would keep the source's id2 from MemberwiseClone.
            wNew.Id2 = SSUtils.GetStandardIdInt();
            wNew.buttonSelectedColorDefault = (ColorGroup)this.buttonSelectedColorDefault.Clone();

            wNew.descriptionAttrs = (DispAttrs)this.descriptionAttrs.Clone();
            wNew.titleTextAttrs = (DispAttrs)this.titleTextAttrs.Clone();
            wNew.buttonAttrs = (DispAttrs)this.buttonAttrs.Clone();
            wNew.marqueeAttrs = (DispAttrs)this.marqueeAttrs.Clone();
            wNew.playbackControlsAttrs = (DispAttrs)this.playbackControlsAttrs.Clone();
            wNew.playListAttrs = (DispAttrs)this.playListAttrs.Clone();
            wNew.playerCtrls = SSUtils.CloneGenericList<PlayerCtrl>(this.playerCtrls);
            return wNew;
        }

        public override string ToString()
        {
            string wId = "";
            // When ShowIds is true the id is appended, e.g. name Hymns with id 42 gives "Hymns Id:
            // 42"; otherwise only the name is returned.
            if (SoundDXManager.ShowIds)
            { wId = " Id: " + id2.ToString(); }
            return this.Name + wId;
        }

        #endregion Public Methods

        #region Public Static Methods

        /// <summary>
        /// The four default image properties below share this pattern and differ only in the file
        /// name under the Image folder.
        /// </summary>
        public static string DefaultPlaybackBackImage
        {
            get
            {
                string wImageFile = PlayList.defaultPlaybackBackImage;
                // Only the empty string triggers the fallback; any other stored value, including
                // null, is returned as is. Setting the property to "" restores the default path.
                if (wImageFile == "")
                {
                    wImageFile = Application.StartupPath + "\\Image\\DefaultPlaybackBackImage.png";
                }
                return wImageFile;
            }
            set { defaultPlaybackBackImage = value; }
        }

        public static string DefaultMarqueeImage
        {
            get
            {
                string wImageFile = PlayList.defaultMarqueeImage;
                if (wImageFile == "")
                {
                    wImageFile = Application.StartupPath + "\\Image\\DefaultMarqueeImage.png";
                }
                return wImageFile;
            }
            set { defaultMarqueeImage = value; }
        }

        public static string DefaultPlayerBackImage
        {
            get
            {
                string wImageFile = PlayList.defaultPlayerBackImage;
                if (wImageFile == "")
                {
                    wImageFile = Application.StartupPath + "\\Image\\DefaultPlayerBackImage.png";
                }
                return wImageFile;
            }
            set { defaultPlayerBackImage = value; }
        }

        public static string DefaultButtonBackImage
        {
            get
            {
                string wImageFile = PlayList.defaultButtonBackImage;
                if (wImageFile == "")
                {
                    wImageFile = Application.StartupPath + "\\Image\\DefaultButtonBackImage.png";
                }
                return wImageFile;
            }
            set { defaultButtonBackImage = value; }
        }

        /// <summary>
        /// Builds the path from the user app-data folder, a Playlist subfolder and the sound list
        /// id, e.g. id 7 gives appUserAppDataPath + "\Playlist\Playlists7.smp"; nothing checks that
        /// the folder or file exists.
        /// </summary>
        public static string PlaylistFilenameGet(int aSoundListId)
        {
            string wPath = SSUtils.appUserAppDataPath + @"\Playlist";
            return wPath + @"\" + "Playlists" + aSoundListId.ToString() + ".smp";
        }


        /// <summary>
        /// Writes a name header and a blank line, then the playlist's property names and values as
        /// listed by SSUtils.GetPropertyNamesValuesFromObject, with numberOfTabs passed through to
        /// that helper.
        /// </summary>
        public static string GetDescription(PlayList aPlayList, int numberOfTabs)
        {
            Type wType;
            StringBuilder wSB = new StringBuilder();
            wSB.AppendLine("Playlist: " + aPlayList.Name);
            wSB.AppendLine("");
            // GetType gives the runtime type, so the extra properties of a derived playlist are
            // listed too.
            wType = aPlayList.GetType();
            StringBuilder wPropertyList
                = SSUtils.GetPropertyNamesValuesFromObject(wType, aPlayList, numberOfTabs);
            wSB.AppendLine(wPropertyList.ToString());
            return wSB.ToString();
        }

        #endregion Public Static Methods

    }
}

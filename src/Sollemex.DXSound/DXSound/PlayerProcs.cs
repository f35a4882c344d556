/*
 * Declares five enumerations of options for player buttons: display style, size mode, column width
 * mode, row height mode and selected-button highlight; their effect lies with the code that reads
 * them.
 */
using System.Media;

using Sollemex.UILib;
using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSound;
using Sollemex.DXSoundBase;

using SysTimer = System.Windows.Forms.Timer;

namespace Sollemex.DXSound
{
    public enum PlayerButtonDisplayStyle { Text_and_Image, Text_Only, Image_Only, Blank };
    public enum PlayerButtonSizeMode { Fill_Table_Cell, AutoSize_to_Text, Use_Button_Size };
    public enum PlayerColumnWidthMode { Size_to_Number_of_Columns, Use_Table_Cell_Width };
    public enum PlayerRowHeightMode { Size_to_Text_Height, Size_to_Number_of_Rows, Use_Table_Cell_Height };
    public enum PlayerSelectedButtonHighlight { Selected_Color_Default, Reverse_Video, No_Highlight };

}

/*
 * Lists the three fields a sound list search can match on.
 */
using Sollemex.CLibBase;
using Sollemex.UILib;
using Sollemex.UtilsBase;
using Sollemex.Utils;

namespace Sollemex.DXSound
{
    public enum SoundListFindType { Name, Description, Filename };     // default Name
}

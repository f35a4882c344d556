using System;

namespace Sollemex.Utils
{
    /// <summary>
    /// An object with a name and a standard id, as kept in the lists that Identify searches.
    /// </summary>
    public interface IIdentify
    {
        string Name { get; set; }
        int Id2 { get; set; }
    }

    /// <summary>
    /// An object shown by its text.
    /// </summary>
    public interface ITextString
    {
        string Text { get; set; }
    }
}

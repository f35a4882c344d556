using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sollemex.UILib
{
    /// <summary>
    /// A named pair of colours, such as a foreground on a background.
    /// </summary>
    [Serializable]
    public class ColorGroup : ICloneable
    {
        private string name = "";
        private Color color1 = Color.Black;
        private Color color2 = Color.White;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Color Color1
        {
            get { return color1; }
            set { color1 = value; }
        }

        public Color Color2
        {
            get { return color2; }
            set { color2 = value; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// How one element is shown: its text, size, images (file paths), colours and anchoring.
    /// </summary>
    [Serializable]
    public class DispAttrs : ICloneable
    {
        private string name = "";
        private string text = "";
        private bool transparentBack;
        private Size size = new Size(64, 32);
        private string image = "";
        private string backgroundImage = "";
        private ColorGroup colors = new ColorGroup();
        private AnchorStyles anchorStyle = AnchorStyles.Top | AnchorStyles.Left;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public bool TransparentBack
        {
            get { return transparentBack; }
            set { transparentBack = value; }
        }

        public Size Size
        {
            get { return size; }
            set { size = value; }
        }

        public string Image
        {
            get { return image; }
            set { image = value; }
        }

        public string BackgroundImage
        {
            get { return backgroundImage; }
            set { backgroundImage = value; }
        }

        public ColorGroup Colors
        {
            get { return colors; }
            set { colors = value; }
        }

        public AnchorStyles AnchorStyle
        {
            get { return anchorStyle; }
            set { anchorStyle = value; }
        }

        /// <summary>
        /// The copy has its own Colors, so it can be restyled alone.
        /// </summary>
        public object Clone()
        {
            DispAttrs clone = (DispAttrs)MemberwiseClone();
            if (colors != null)
                clone.colors = (ColorGroup)colors.Clone();
            return clone;
        }
    }

    /// <summary>
    /// A special command key of a playlist.
    /// </summary>
    [Serializable]
    public class CommandKey
    {
    }

    /// <summary>
    /// Saved layout of a tool strip.
    /// </summary>
    [Serializable]
    public class ToolStripAttrs
    {
    }
}

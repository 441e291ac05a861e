// Stand-in for DevComponents.DotNetBar, a commercial WinForms control suite that no registry serves.
// Each control derives from its WinForms twin; the style members that the designers set are kept
// as plain values and do not change how the controls look.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eDotNetBarStyle { Office2007 }

    public enum eColorSchemePart { None, PanelBackground, PanelBackground2, PanelBorder, PanelText }

    public enum eStyleBorderType { None, Solid }

    public enum eCornerType { Square, Rounded }

    public enum eStyleTextAlignment { Near, Center }

    public class ElementStyle
    {
        public string Class { get; set; }
        public eColorSchemePart BackColorSchemePart { get; set; }
        public eColorSchemePart BackColor2SchemePart { get; set; }
        public int BackColorGradientAngle { get; set; }
        public eStyleBorderType BorderBottom { get; set; }
        public eStyleBorderType BorderLeft { get; set; }
        public eStyleBorderType BorderRight { get; set; }
        public eStyleBorderType BorderTop { get; set; }
        public int BorderBottomWidth { get; set; }
        public int BorderLeftWidth { get; set; }
        public int BorderRightWidth { get; set; }
        public int BorderTopWidth { get; set; }
        public eColorSchemePart BorderColorSchemePart { get; set; }
        public int CornerDiameter { get; set; }
        public eCornerType CornerType { get; set; }
        public eStyleTextAlignment TextAlignment { get; set; }
        public eStyleTextAlignment TextLineAlignment { get; set; }
        public eColorSchemePart TextColorSchemePart { get; set; }
    }

    public class Office2007Form : Form
    {
        public bool EnableGlass { get; set; }
    }

    public class LabelX : Label
    {
        private ElementStyle backgroundStyle = new ElementStyle();
        private StringAlignment textAlignment;

        public ElementStyle BackgroundStyle { get { return this.backgroundStyle; } }

        public StringAlignment TextAlignment
        {
            get { return this.textAlignment; }
            set
            {
                this.textAlignment = value;
                this.TextAlign = value == StringAlignment.Center ? ContentAlignment.MiddleCenter : value == StringAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            }
        }
    }

    public class ButtonX : Button
    {
    }

    public class ListBoxAdv : ListBox
    {
        private ElementStyle backgroundStyle = new ElementStyle();

        public ElementStyle BackgroundStyle { get { return this.backgroundStyle; } }
        public bool AutoScroll { get; set; }
        public bool ContainerControlProcessDialogKey { get; set; }
        public bool DragDropSupport { get; set; }
    }

    public class ComboBoxItem
    {
        public ComboBoxItem(string name) : this(name, name)
        {
        }

        public ComboBoxItem(string name, string text)
        {
            this.Name = name;
            this.Text = text;
            this.Enabled = true;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public bool Enabled { get; set; }
        public object Tag { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}

namespace DevComponents.DotNetBar.Controls
{
    public class GroupPanel : GroupBox
    {
        private ElementStyle style = new ElementStyle();
        private ElementStyle styleMouseDown = new ElementStyle();
        private ElementStyle styleMouseOver = new ElementStyle();

        public Color CanvasColor { get; set; }
        public eDotNetBarStyle ColorSchemeStyle { get; set; }
        public Color DisabledBackColor { get; set; }
        public ElementStyle Style { get { return this.style; } }
        public ElementStyle StyleMouseDown { get { return this.styleMouseDown; } }
        public ElementStyle StyleMouseOver { get { return this.styleMouseOver; } }
    }

    public class ComboBoxEx : ComboBox
    {
    }

    public class TextBoxX : TextBox
    {
        private ElementStyle border = new ElementStyle();

        public ElementStyle Border { get { return this.border; } }
    }

    public class ListViewEx : ListView
    {
        private ElementStyle border = new ElementStyle();

        public ElementStyle Border { get { return this.border; } }
        public Font ColumnHeaderFont { get; set; }
        public Color DisabledBackColor { get; set; }
    }
}

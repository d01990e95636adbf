// Stand-in for the suite framework's widgets (Talretec.Controls.Widgets): one WPF control behind each,
// raising the events that the dialogs subscribe to on a person's click, typing, selection or key.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Talretec.Controls.Views;

namespace Talretec.Controls.Widgets
{
    public interface ITextable
    {
        string Text { get; set; }
    }

    public interface ICheckable
    {
        bool? IsChecked { get; set; }
        event EventHandler Commanding;
    }

    public interface ISelectEditable
    {
        int SelectedIndex { get; set; }
        event EventHandler Commanding;
    }

    public class Widget : View
    {
        protected Widget(FrameworkElement element)
            : base(element)
        {
        }

        public event EventHandler Commanding;

        public void Focus()
        {
            Element.Focus();
        }

        protected void RaiseCommanding()
        {
            if (Commanding != null)
                Commanding(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes the widget that a layout element names, with its literal Caption or Text.
        /// </summary>
        public static Widget Create(XElement element)
        {
            string caption = (string)element.Attribute("Caption") ?? (string)element.Attribute("Text") ?? string.Empty;
            Widget widget;
            switch (element.Name.LocalName)
            {
                case "Label": widget = new Label(); break;
                case "Edit": widget = new Edit((bool?)element.Attribute("Multiline") == true); break;
                case "Password": widget = new Password(); break;
                case "Button": widget = new Button(); break;
                case "DialogButton": widget = new DialogButton(); break;
                case "CheckBox": widget = new CheckBox(); break;
                case "Combo": widget = new Combo(element.Elements("Item").Select(item => item.Value)); break;
                case "Group": widget = new Group(); break;
                case "ListView": widget = new ListView(element.Elements("Column")); break;
                default: throw new NotSupportedException("No widget class " + element.Name.LocalName);
            }
            if (widget is ITextable)
                ((ITextable)widget).Text = caption;
            else if (widget is Button)
                ((Button)widget).Caption = caption;
            else if (widget is CheckBox)
                ((ContentControl)widget.Element).Content = caption;
            else if (widget is Group)
                ((GroupBox)widget.Element).Header = caption;
            if (element.Attribute("Width") != null)
                widget.Element.Width = (double)element.Attribute("Width");
            if (element.Attribute("Height") != null)
                widget.Element.Height = (double)element.Attribute("Height");
            return widget;
        }
    }

    public class Label : Widget, ITextable
    {
        public Label() : base(new TextBlock { TextWrapping = TextWrapping.Wrap }) { }

        public string Text
        {
            get { return ((TextBlock)Element).Text; }
            set { ((TextBlock)Element).Text = value; }
        }
    }

    public class Edit : Widget, ITextable
    {
        private readonly TextBox box;

        public Edit(bool multiline)
            : base(new TextBox { AcceptsReturn = multiline, TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap })
        {
            box = (TextBox)Element;
            box.TextChanged += delegate(object sender, TextChangedEventArgs e)
            {
                if (TextChanged != null)
                    TextChanged(this, e);
            };
            box.PreviewTextInput += delegate(object sender, TextCompositionEventArgs e)
            {
                e.Handled = IsNumeric && !e.Text.All(char.IsDigit);
            };
        }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// A numeric edit takes digits only from the keyboard.
        /// </summary>
        public bool IsNumeric { get; set; }

        public string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }
    }

    /// <summary>
    /// A password box; every change of its text raises Commanding.
    /// </summary>
    public class Password : Widget, ITextable
    {
        private readonly PasswordBox box;

        public Password()
            : base(new PasswordBox())
        {
            box = (PasswordBox)Element;
            box.PasswordChanged += delegate { RaiseCommanding(); };
        }

        public string Text
        {
            get { return box.Password; }
            set { box.Password = value; }
        }
    }

    public class Button : Widget
    {
        public Button()
            : base(new System.Windows.Controls.Button { MinWidth = 80, Padding = new Thickness(6, 2, 6, 2) })
        {
            ((System.Windows.Controls.Button)Element).Click += delegate { RaiseCommanding(); };
        }

        public string Caption
        {
            get { return ((System.Windows.Controls.Button)Element).Content as string; }
            set { ((System.Windows.Controls.Button)Element).Content = value; }
        }
    }

    /// <summary>
    /// A button that closes the dialog: IDC_Ok, IDC_Cancel.
    /// </summary>
    public class DialogButton : Button
    {
    }

    public class CheckBox : Widget, ICheckable
    {
        public CheckBox()
            : base(new System.Windows.Controls.CheckBox())
        {
            ((System.Windows.Controls.CheckBox)Element).Click += delegate { RaiseCommanding(); };
        }

        public bool? IsChecked
        {
            get { return ((System.Windows.Controls.CheckBox)Element).IsChecked; }
            set { ((System.Windows.Controls.CheckBox)Element).IsChecked = value; }
        }
    }

    /// <summary>
    /// A drop-down list; a change of selection raises Commanding.
    /// </summary>
    public class Combo : Widget, ISelectEditable
    {
        private readonly ComboBox box;

        public Combo(IEnumerable<string> items)
            : base(new ComboBox())
        {
            box = (ComboBox)Element;
            foreach (string item in items)
                box.Items.Add(new Data(item));
            if (box.Items.Count > 0)
                box.SelectedIndex = 0;
            box.SelectionChanged += delegate { RaiseCommanding(); };
        }

        public int SelectedIndex
        {
            get { return box.SelectedIndex; }
            set { box.SelectedIndex = value; }
        }

        public void InsertItem(int index, Data data)
        {
            box.Items.Insert(index, data);
        }
    }

    public class Group : Widget
    {
        public Group()
            : base(new GroupBox { Content = new StackPanel() })
        {
        }

        public Panel Panel
        {
            get { return (Panel)((GroupBox)Element).Content; }
        }
    }

    public class Image
    {
        public Image(Engine engine, string path)
        {
            Source = new BitmapImage(new Uri(path, UriKind.Absolute));
        }

        public ImageSource Source { get; private set; }
    }

    /// <summary>
    /// An item's text with an optional picture in front of it.
    /// </summary>
    public class Data
    {
        public Data(string text, Image image = null, object tag = null)
        {
            Text = text;
            Image = image;
        }

        public string Text { get; private set; }
        public Image Image { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public class ColumnHeader
    {
        public string Caption { get; set; }
    }

    /// <summary>
    /// A list with column headers. Double clicking a row raises ItemDbClicked, a header
    /// HeaderDbClicked with the GridViewColumnHeader as its OriginalSource.
    /// </summary>
    public class ListView : Widget
    {
        private readonly System.Windows.Controls.ListView list;
        private readonly ObservableCollection<Data[]> rows = new ObservableCollection<Data[]>();

        public ListView(IEnumerable<XElement> columns)
            : base(new System.Windows.Controls.ListView { Height = 200 })
        {
            list = (System.Windows.Controls.ListView)Element;
            list.ItemsSource = rows;
            Header = new List<ColumnHeader>();
            GridView view = new GridView();
            foreach (XElement column in columns)
            {
                int index = Header.Count;
                Header.Add(new ColumnHeader { Caption = (string)column.Attribute("Caption") });
                view.Columns.Add(new GridViewColumn
                {
                    Header = Header[index].Caption,
                    Width = (double?)column.Attribute("Width") ?? 150,
                    CellTemplate = CellTemplate(index),
                });
            }
            list.View = view;
            list.SelectionMode = SelectionMode.Single;

            list.SelectionChanged += delegate(object sender, SelectionChangedEventArgs e)
            {
                if (SelectionChanged != null)
                    SelectionChanged(this, e);
            };
            list.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (KeyDown != null)
                    KeyDown(this, e);
            };
            list.MouseDoubleClick += delegate(object sender, MouseButtonEventArgs e)
            {
                GridViewColumnHeader header = FindAncestor<GridViewColumnHeader>(e.OriginalSource as DependencyObject);
                if (header != null)
                {
                    if (HeaderDbClicked != null)
                        HeaderDbClicked(this, new RoutedEventArgs(e.RoutedEvent, header));
                }
                else if (FindAncestor<ListViewItem>(e.OriginalSource as DependencyObject) != null && ItemDbClicked != null)
                {
                    ItemDbClicked(this, e);
                }
            };
        }

        public event SelectionChangedEventHandler SelectionChanged;
        public event RoutedEventHandler ItemDbClicked;
        public event RoutedEventHandler HeaderDbClicked;
        public event KeyEventHandler KeyDown;

        public List<ColumnHeader> Header { get; private set; }

        public int RowCount
        {
            get { return rows.Count; }
        }

        public int SelectedIndex
        {
            get { return list.SelectedIndex; }
            set { list.SelectedIndex = value; }
        }

        public void Clear()
        {
            rows.Clear();
        }

        /// <summary>
        /// One cell a column: a Data, or a text.
        /// </summary>
        public void AddRow(params object[] cells)
        {
            rows.Add(cells.Select(cell => cell as Data ?? new Data(Convert.ToString(cell))).ToArray());
        }

        private static DataTemplate CellTemplate(int index)
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding("[" + index + "].Image.Source"));
            image.SetValue(FrameworkElement.MaxHeightProperty, 16.0);
            panel.AppendChild(image);
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("[" + index + "].Text"));
            panel.AppendChild(text);
            return new DataTemplate { VisualTree = panel };
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as T;
        }
    }
}

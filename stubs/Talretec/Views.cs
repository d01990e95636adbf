// Stand-in for the suite framework's views (Talretec.Controls.Views, .AttrType, .Native, .Markup):
// dialogs built from the XML layouts beside the program, one WPF window each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;
using Talretec.Controls.Widgets;

namespace Talretec.Controls.AttrType
{
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2,
    }
}

namespace Talretec.Controls.Views
{
    public class View
    {
        /// <summary>
        /// Lets the views' subclasses write AttrType.Visibility.X, as they do in the suite.
        /// </summary>
        public static class AttrType
        {
            public static class Visibility
            {
                public const global::Talretec.Controls.AttrType.Visibility Visible = global::Talretec.Controls.AttrType.Visibility.Visible;
                public const global::Talretec.Controls.AttrType.Visibility Hidden = global::Talretec.Controls.AttrType.Visibility.Hidden;
                public const global::Talretec.Controls.AttrType.Visibility Collapsed = global::Talretec.Controls.AttrType.Visibility.Collapsed;
            }
        }

        protected View(FrameworkElement element)
        {
            Element = element;
        }

        public FrameworkElement Element { get; private set; }

        public bool IsEnabled
        {
            get { return Element.IsEnabled; }
            set { Element.IsEnabled = value; }
        }

        public global::Talretec.Controls.AttrType.Visibility Visibility
        {
            get { return (global::Talretec.Controls.AttrType.Visibility)(int)Element.Visibility; }
            set { Element.Visibility = (System.Windows.Visibility)(int)value; }
        }
    }

    /// <summary>
    /// A dialog made from the layout file layoutName. OnInitDialog runs when the window is loaded,
    /// OnDefaultMeasured once it is first drawn; OnOK and OnCancel close it with true and false; F1
    /// asks for OnHelp.
    /// </summary>
    public class Dialog : View, IDisposable
    {
        private readonly Dictionary<string, Widget> widgets;
        private readonly Native.DialogImpl impl;

        public Dialog(Engine engine, string layoutName)
            : this(engine, new Dictionary<string, Widget>(), Path.Combine(engine.PathManager.LayoutPath, layoutName))
        {
        }

        private Dialog(Engine engine, Dictionary<string, Widget> widgets, string layoutFile)
            : base(new Native.DialogImpl(engine, Markup.LayoutLoader.Load(layoutFile, widgets)))
        {
            Engine = engine;
            this.widgets = widgets;
            impl = (Native.DialogImpl)Element;

            foreach (KeyValuePair<string, Widget> pair in widgets)
            {
                DialogButton button = pair.Value as DialogButton;
                if (button == null)
                    continue;
                if (pair.Key == "IDC_Ok")
                    button.Commanding += delegate { OnOK(); };
                else if (pair.Key == "IDC_Cancel")
                    button.Commanding += delegate { OnCancel(); };
            }

            impl.TitleCloseButton.Click += delegate { OnCancel(); };
            impl.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.F1)
                    OnHelp();
            };
            impl.Loaded += delegate { OnInitDialog(); };
            bool measured = false;
            impl.ContentRendered += delegate
            {
                if (measured)
                    return;
                measured = true;
                OnDefaultMeasured();
            };
            impl.SizeChanged += delegate { OnSizeChanged(); };
            impl.Closing += delegate { OnClosing(); };
            impl.Closed += delegate { OnClosed(); };
        }

        public Engine Engine { get; private set; }
        public string Help { get; set; }

        public string Caption
        {
            get { return impl.Title; }
            set { impl.Title = value; }
        }

        public object Find(string id, bool recursive = false)
        {
            Widget widget;
            return widgets.TryGetValue(id, out widget) ? widget : null;
        }

        public bool? ShowDialog()
        {
            return impl.ShowDialog();
        }

        public IntPtr GetHandle()
        {
            return new WindowInteropHelper(impl).EnsureHandle();
        }

        public object GetNativeImpl()
        {
            return impl;
        }

        public void Dispose()
        {
            if (impl.IsVisible)
                impl.Close();
        }

        protected virtual void OnInitDialog() { }
        protected virtual void OnDefaultMeasured() { }
        protected virtual void OnSizeChanged() { }
        protected virtual void OnHelp() { }
        protected virtual void OnClosing() { }
        protected virtual void OnClosed() { }

        protected virtual void OnOK()
        {
            impl.DialogResult = true;
        }

        protected virtual void OnCancel()
        {
            impl.DialogResult = false;
        }
    }
}

namespace Talretec.Controls.Native
{
    /// <summary>
    /// The dialog's window: no system frame, the skin's border and a title bar of its own, so the
    /// whole window is client area.
    /// </summary>
    public class DialogImpl : Window
    {
        private readonly TextBlock title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };

        public DialogImpl(Engine engine, FrameworkElement content)
        {
            Dictionary<string, object> skin = engine.SkinManager.Dic;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            BorderBrush = Brushes.Gray;
            BorderThickness = (Thickness)skin["_Dialog.Thickness"];

            TitleCloseButton = new System.Windows.Controls.Button { Content = "\u00D7", Width = 28 };
            DockPanel.SetDock(TitleCloseButton, Dock.Right);
            DockPanel titleBar = new DockPanel { LastChildFill = true };
            titleBar.Children.Add(TitleCloseButton);
            titleBar.Children.Add(title);
            Border titleBorder = new Border
            {
                Height = (double)skin["_Dialog.TitleBar.Height"],
                BorderThickness = (Thickness)skin["_Dialog.TitleBar.Thickness"],
                BorderBrush = Brushes.Gray,
                Background = SystemColors.ActiveCaptionBrush,
                Child = titleBar,
            };
            titleBorder.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs e) { DragMove(); };
            DockPanel.SetDock(titleBorder, Dock.Top);

            DockPanel root = new DockPanel();
            root.Children.Add(titleBorder);
            root.Children.Add(content);
            Content = root;
            Title = (string)content.Tag;
            Width = content.Width;
            content.Width = double.NaN;
            if (double.IsNaN(content.Height))
                SizeToContent = SizeToContent.Height;
            else
                Height = content.Height + titleBorder.Height + BorderThickness.Top + BorderThickness.Bottom;
            content.Height = double.NaN;
        }

        public System.Windows.Controls.Button TitleCloseButton { get; private set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TitleProperty)
                title.Text = Title;
        }
    }
}

namespace Talretec.Controls.Markup
{
    /// <summary>
    /// Reads a layout: the root element's Caption, Width and (optional) Height, and one element a
    /// widget, named by its widget class, with an Id that the code finds and a literal Caption or
    /// Text. Group holds widgets in a frame; Row lays its widgets side by side.
    /// </summary>
    public static class LayoutLoader
    {
        public static FrameworkElement Load(string layoutFile, Dictionary<string, Widget> widgets)
        {
            XElement root = XDocument.Load(layoutFile).Root;
            StackPanel panel = new StackPanel { Margin = new Thickness(10), Width = (double)root.Attribute("Width") };
            if (root.Attribute("Height") != null)
                panel.Height = (double)root.Attribute("Height");
            panel.Tag = (string)root.Attribute("Caption");
            AddChildren(root, panel, widgets);
            return panel;
        }

        private static void AddChildren(XElement parent, Panel panel, Dictionary<string, Widget> widgets)
        {
            foreach (XElement element in parent.Elements())
            {
                if (element.Name.LocalName == "Row")
                {
                    StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                    AddChildren(element, row, widgets);
                    panel.Children.Add(row);
                    continue;
                }

                Widget widget = Widget.Create(element);
                if (widget is Group)
                    AddChildren(element, ((Group)widget).Panel, widgets);
                widget.Element.Margin = new Thickness(3);
                panel.Children.Add(widget.Element);

                string id = (string)element.Attribute("Id");
                if (id != null)
                    widgets[id] = widget;
            }
        }
    }
}

// Plain stand-in for AvalonEdit's TextEditor (not served for net48): no highlighting or folding; it
// shows its TextDocument in a plain TextBox that follows the document, and edits typed into the box
// go back to the document.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly),
            typeof(bool), typeof(TextEditor), new PropertyMetadata(false, (d, e) => ((TextEditor)d).box.IsReadOnly = (bool)e.NewValue));

        private readonly TextBox box = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            TextWrapping = TextWrapping.NoWrap,
            FontFamily = new FontFamily("Consolas"),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        private TextDocument document;
        private bool syncing;

        public TextEditor()
        {
            Content = box;
            box.TextChanged += (s, e) =>
            {
                if (!syncing) WithSync(() => document.Text = box.Text);
            };
            Document = new TextDocument();
        }

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != null) document.Changed -= DocumentChanged;
                document = value ?? new TextDocument();
                document.Changed += DocumentChanged;
                WithSync(() => box.Text = document.Text);
            }
        }

        public string Text
        {
            get { return document.Text; }
            set { document.Text = value; }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public int LineCount => document.LineCount;

        public void AppendText(string textData)
        {
            document.Insert(document.TextLength, textData);
        }

        public void Clear()
        {
            document.Text = "";
        }

        public void ScrollToEnd()
        {
            box.ScrollToEnd();
        }

        private void DocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            if (syncing) return;
            if (e.Offset == box.Text.Length && e.RemovalLength == 0)
                WithSync(() => box.AppendText(e.InsertedText));
            else
                WithSync(() => box.Text = document.Text);
        }

        private void WithSync(System.Action action)
        {
            syncing = true;
            try { action(); }
            finally { syncing = false; }
        }
    }
}

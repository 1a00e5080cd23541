// Plain stand-in for AvalonEdit's TextDocument and DocumentChangeEventArgs (not served for net48):
// the text held in a StringBuilder, raising Changed after every insert, remove or replace.
using System;
using System.Text;

namespace ICSharpCode.AvalonEdit.Document
{
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText ?? "";
            InsertedText = insertedText ?? "";
        }

        public int Offset { get; }

        public string RemovedText { get; }

        public string InsertedText { get; }

        public int RemovalLength => RemovedText.Length;
    }

    public class TextDocument
    {
        private readonly StringBuilder text = new StringBuilder();

        public event EventHandler<DocumentChangeEventArgs> Changed;

        public string Text
        {
            get { return text.ToString(); }
            set { Replace(0, text.Length, value ?? ""); }
        }

        public int TextLength => text.Length;

        public int LineCount
        {
            get
            {
                int count = 1;
                for (int i = 0; i < text.Length; i++)
                    if (text[i] == '\n') count++;
                return count;
            }
        }

        public void Insert(int offset, string insertedText)
        {
            Replace(offset, 0, insertedText);
        }

        public void Remove(int offset, int length)
        {
            Replace(offset, length, "");
        }

        public void Replace(int offset, int length, string newText)
        {
            var removed = text.ToString(offset, length);
            text.Remove(offset, length);
            text.Insert(offset, newText ?? "");
            Changed?.Invoke(this, new DocumentChangeEventArgs(offset, removed, newText));
        }
    }
}

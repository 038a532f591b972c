/*
 * Expands abbreviations typed into a TextBox. Keys and replacements are copied from an
 * AutoTextCollection when the box is attached, and the word just before the caret is swapped for
 * its replacement. On TextChanged this happens only after a space is typed; ProcessAutoTextLeave
 * expands the word that ends at the caret without needing a space.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Client.Data;

namespace Leap.Timesheet.ObjectModel
{
    public sealed class AutoTextComponent
    {
        private readonly AutoTextCollection _autoTextCollection;
        private TextBox _textBox;
        private readonly Dictionary<string, string> _autoTextDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Set while the component changes the text itself, so the TextChanged raised by that
        /// change is ignored.
        /// </summary>
        private bool _processing;

        public AutoTextComponent(AutoTextCollection autoTextCollection)
        {
            _autoTextCollection = autoTextCollection;
        }

        /// <summary>
        /// Rebuilds the lookup from the collection. Dictionary.Add throws if two entries share a
        /// key, and lookups are case-sensitive.
        /// </summary>
        private void Populate()
        {
            _autoTextDictionary.Clear();
            foreach (AutoText autoText in _autoTextCollection)
            {
                _autoTextDictionary.Add(autoText.Key, autoText.Value);
            }
        }

        public TextBox TextComponent
        {
            get { return _textBox; }
            set
            {
                if (_textBox != null)
                    _textBox.TextChanged -= HandleTextChanged;

                _textBox = value;
                if (value != null)
                {
                    Populate();
                    // Removing the handler before adding it keeps it attached once, even when the
                    // same box is assigned again.
                    _textBox.TextChanged -= HandleTextChanged;
                    _textBox.TextChanged += HandleTextChanged;
                }
            }
        }

        public void ProcessAutoTextLeave()
        {
            Process(_textBox, true);
        }

        private void HandleTextChanged(object sender, EventArgs e)
        {
            Process(_textBox, false);
        }

        private void Process(TextBox textBox, bool isTab)
        {
            if (_processing || _autoTextDictionary.Count == 0)
                return;

            var currentCaretPosition = textBox.SelectionStart;
            if (currentCaretPosition == 0)
                return;

            var text = textBox.Text;
            // Outside the leave case, the character before the caret must be a space, and the word
            // is taken to end just before that space.
            if (!isTab && text[currentCaretPosition - 1] != ' ')
                return;

            var item = GetLastWord(text, isTab ? currentCaretPosition : currentCaretPosition - 1);
            if (item == null)
                return;

            string replacementText;
            if (!_autoTextDictionary.TryGetValue(item.Key, out replacementText))
                return;

            // Example: text "hello brb " with the caret at 10 gives key "brb" at index 6. With
            // replacement "be right back" the text becomes "hello be right back ", and the caret
            // moves to 10 + 13 - 3 = 20, just after the trailing space.
            _processing = true;

            text = text.Remove(item.StartIndex, item.Key.Length);
            text = text.Insert(item.StartIndex, replacementText);

            textBox.Text = text;
            textBox.SelectionStart = (currentCaretPosition + replacementText.Length) - item.Key.Length;

            _processing = false;
        }

        private AutoTextItem GetLastWord(string text, int caretPosition)
        {
            // A caret at 0 or 1 returns null, so a one-character word at the very start is never
            // looked up. When the character before the caret is a space, the word is empty and
            // null is returned.
            if (caretPosition <= 1)
                return null;

            // LastIndexOf returns -1 when there is no earlier space, which makes the word start at
            // index 0.
            var startIndex = text.LastIndexOf(' ', caretPosition - 1) + 1;

            if (caretPosition == startIndex)
                return null;

            return new AutoTextItem(startIndex, text.Substring(startIndex, caretPosition - startIndex));
        }

        private class AutoTextItem
        {
            public AutoTextItem(int startIndex, string key)
            {
                StartIndex = startIndex;
                Key = key;
            }

            public int StartIndex { get; private set; }

            public string Key { get; private set; }
        }
    }
}

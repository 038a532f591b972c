/*
 * A clickable label that stores an action run by Execute, an optional shortcut key, and a
 * highlight flag whose every assignment raises HighlightChanged. It provides the visitor dispatch
 * for worksheet bars, worksheet-view bars and toolbars, while status-bar dispatch comes from
 * Label.
 */
using System;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public class Button : Label
    {
        public event EventHandler HighlightChanged;
        private readonly Action _onClickHandler;
        private bool _highlighted;
        private Keys _keys;

        public bool Highlighted
        {
            get { return _highlighted; }
            set
            {
                // The event is raised even when the new value equals the old one.
                _highlighted = value;
                OnHightlightChanged();
            }
        }

        public Keys Keys
        {
            get { return _keys; }
            set { _keys = value; }
        }

        public Button(string text, Image image, Action onClickHandler)
            : base(text, image)
        {
            _onClickHandler = onClickHandler;
            // The image constructor shows image and text; the text-only constructor below leaves
            // the image null and uses the Text style.
            DisplayStyle = DisplayStyle.ImageAndText;
        }

        public Button(string text, Action onClickHandler)
            : base(text)
        {
            _onClickHandler = onClickHandler;
            DisplayStyle = DisplayStyle.Text;
        }

        public void Execute()
        {
            // A null handler makes Execute do nothing instead of throwing.
            if (_onClickHandler != null)
                _onClickHandler();
        }

        private void OnHightlightChanged()
        {
            if (HighlightChanged != null)
            {
                HighlightChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Each override passes this typed as Button, so the visitor's Button overload runs;
        /// DropDownButton, SplitButton and ToolTipButton override only the toolbar one, so on the
        /// other bars they are visited as Button.
        /// </summary>
        public override void Accept(IWorksheetBarVisitor v)
        {
            v.Visit(this);
        }

        public override void Accept(IWorksheetViewBarVisitor v)
        {
            v.Visit(this);
        }

        public override void Accept(IToolBarVisitor v)
        {
            v.Visit(this);
        }
    }
}

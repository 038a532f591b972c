namespace Leap.Timesheet.ObjectModel
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Leap.Timesheet.Common;

    /// <summary>
    /// MenuItem provides a control for the menu
    /// </summary>
    public class MenuItem : Button
    {
        /// <summary>
        /// Child entries and separators, listed in the order they are displayed.
        /// </summary>
        readonly List<Control> _items = new List<Control>();
        readonly ToolStripItemAlignment _alignment;

        public List<Control> Items 
        {
            get 
            {
                return _items;
            }
        }

        public ToolStripItemAlignment Alignment
        {
            get
            {
                return _alignment;
            }
        }

        #region Constructors

        /// <summary>
        /// Creates a new MenuItem
        /// </summary>
        /// <param name="text">The text of the MenuItem</param>
        /// <param name="onClickHandler">The action to take when the menu clicks</param>
        public MenuItem(string text, System.Action onClickHandler) : base(text, onClickHandler)
        {
            // Constructors that take no alignment place the item on the left.
            _alignment = ToolStripItemAlignment.Left;
        }
        
        public MenuItem(string text, System.Action onClickHandler, ToolStripItemAlignment alignment) : base(text, onClickHandler)
        {
            _alignment = alignment;
        }

        public MenuItem(string text, Image img, System.Action clickHandler) : base(text, img, clickHandler)
        {
            _alignment = ToolStripItemAlignment.Left;
        }
        public MenuItem(string text, Image img, System.Action clickHandler, ToolStripItemAlignment alignment) : base(text, img, clickHandler)
        {
            _alignment = alignment;
        }

        #endregion // Constructors

        #region Overrides

        /// <summary>
        /// Accepts a menu bar visitor.
        /// </summary>
        /// <param name="v"></param>
        public override void Accept(IMenuBarVisitor v)
        {
            // Double dispatch: the visitor receives the concrete MenuItem type, so it can render
            // submenus and alignment.
            v.Visit(this);
        }

        #endregion // Overrides
    }
}

/*
 * Button that holds a list of child controls for its drop-down, plus tooltip text and flags for
 * showing the text and the tooltip. Toolbar visitors receive it through its own Visit overload;
 * other bars see it as a plain Button.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public class DropDownButton : Button
    {
        private readonly List<Control> _childControls = new List<Control>();
        private readonly string _toolTipText;
        private readonly bool _showText;
        private readonly bool _showToolTip;

        public string ToolTipText
        {
            get { return _toolTipText; }
        }

        public bool IsTextShown
        {
            get { return _showText; }
        }

        public bool IsToolTipShown
        {
            get { return _showToolTip; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so owners such as DateFilterButton add items to it
        /// directly. It starts empty and is never replaced.
        /// </summary>
        public List<Control> Items
        {
            get { return _childControls; }
        }

        /// <summary>
        /// This overload passes no image, so Button gives it the Text style; the image overload
        /// below gets ImageAndText.
        /// </summary>
        public DropDownButton(string text, Action onClickHandler, string sToolTips, bool showText, bool showToolTip)
            : base(text, onClickHandler)
        {
            _toolTipText = sToolTips;
            _showText = showText;
            _showToolTip = showToolTip;
        }

        public DropDownButton(string text, Image image,
                              Action onClickHandler, string toolTips, bool showText,
                              bool showToolTip)
            : base(text, image, onClickHandler)
        {
            _toolTipText = toolTips;
            _showText = showText;
            _showToolTip = showToolTip;
        }

        public override void Accept(IToolBarVisitor v)
        {
            v.Visit(this);
        }
    }
}

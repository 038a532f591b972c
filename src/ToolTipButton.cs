/*
 * Button with tooltip text and flags for showing its text and tooltip, all fixed in the
 * constructor; it has no child items. Its toolbar Accept sends it to the visitor's ToolTipButton
 * overload, while other bars treat it as a Button.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class ToolTipButton : Button
    {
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
        /// The imageless overload gets the Text style from Button; the image overload gets
        /// ImageAndText, which a subclass may reassign afterwards, as DeleteButton does.
        /// </summary>
        public ToolTipButton(string text, Action onClickHandler, string toolTips, bool showText, bool showToolTip)
            : base(text, onClickHandler)
        {
            _toolTipText = toolTips;
            _showText = showText;
            _showToolTip = showToolTip;
        }

        public ToolTipButton(string text, Image image, Action onClickHandler, string toolTips, bool showText, bool showToolTip)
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

/*
 * Button with a main click action, a list of child controls for its menu, tooltip text, and flags
 * for showing the text and the tooltip. It matches DropDownButton member for member but has its
 * own toolbar Visit overload, so toolbar visitors can tell the two apart.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public class SplitButton : Button
    {
        private readonly List<Control> m_ChildControls = new List<Control>();
        private readonly string m_ToolTipText;
        private readonly bool m_ShowText;
        private readonly bool m_ShowToolTip;

        public string ToolTipText
        {
            get { return m_ToolTipText; }
        }

        public bool IsTextShown
        {
            get { return m_ShowText; }
        }

        public bool IsToolTipShown
        {
            get { return m_ShowToolTip; }
        }

        /// <summary>
        /// Live list that starts empty; subclasses fill it in their constructors after this base
        /// constructor has run.
        /// </summary>
        public List<Control> Items
        {
            get { return m_ChildControls; }
        }

        public SplitButton(string text, Action onClickHandler, string toolTips, bool showText, bool showToolTip)
            : base(text, onClickHandler)
        {
            m_ToolTipText = toolTips;
            m_ShowText = showText;
            m_ShowToolTip = showToolTip;
        }

        public SplitButton(string text, Image image, Action onClickHandler, string toolTips, bool showText, bool showToolTip)
            : base(text, image, onClickHandler)
        {
            m_ToolTipText = toolTips;
            m_ShowText = showText;
            m_ShowToolTip = showToolTip;
        }

        /// <summary>
        /// Only toolbar visitors see this as a SplitButton; the other bars dispatch it as a Button.
        /// </summary>
        public override void Accept(IToolBarVisitor v)
        {
            v.Visit(this);
        }
    }
}

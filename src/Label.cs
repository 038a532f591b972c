/*
 * Observable item with text and image: each property setter stores its value and then raises the
 * matching change event, so subscribers can mirror the change. Each constructor picks the display
 * style from its arguments: text only, image only, or both. Status-bar visitors are dispatched
 * here, so every Label subclass appears on the status bar as a Label unless it overrides this.
 */
using System;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public class Label : Control
    {
        private string _text;
        
        public event EventHandler TextChanged;
        public event EventHandler SpringChanged;
        public event EventHandler ImageChanged;
        public event EventHandler DisplayStyleChanged;
        
        public DisplayStyle DisplayStyle
        {
            get { return _style; }
            set { _style = value; OnDisplayStyleChanged(); }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; OnImageChanged(); }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; OnTextChanged(); }
        }
        
        public bool Spring
        {
            get { return _spring; }
            set { _spring = value; OnSpringChanged(); }
        }

        public Label(string text)
        {
            _text = text;
            // Text-only labels leave the image null.
            _style = DisplayStyle.Text;
        }

        /// <summary>
        /// Chains to the text constructor, so the style is Text and only Spring differs.
        /// </summary>
        public Label(string text, bool spring)
            :this(text)
        {
            // Constructors assign fields directly, so none of the change events fire during
            // construction.
            _spring = spring;
        }

        public Label(string text, Image image)
        {
            _text = text;
            _image = image;
            _style = DisplayStyle.ImageAndText;
        }

        /// <summary>
        /// Image-only labels leave _text null, so Text returns null until it is set.
        /// </summary>
        public Label(Image image)
        {
            _image = image;
            _style = DisplayStyle.Image;
        }
        
        public override void Accept(IStatusBarVisitor v)
        {
            v.Visit(this);
        }

        /// <summary>
        /// Spring defaults to false and the image to null; every constructor sets _style.
        /// </summary>
        private bool _spring = false;
        private Image _image;
        private DisplayStyle _style;

        private void OnImageChanged()
        {
            if (ImageChanged != null)
            {
                ImageChanged(this, new EventArgs());
            }
        }

        private void OnTextChanged()
        {
            if (TextChanged != null)
            {
                TextChanged(this, new EventArgs());
            }
        }

        private void OnSpringChanged()
        {
            if (SpringChanged != null)
            {
                SpringChanged(this, new EventArgs());
            }
        }

        private void OnDisplayStyleChanged()
        {
            if (DisplayStyleChanged != null)
            {
                DisplayStyleChanged(this, new EventArgs());
            }
        }
    }
}

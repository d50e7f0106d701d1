using System.Drawing;

namespace MyNRDesigner
{
    /// <summary>Panel option.</summary>
    public class MyPanelOption
    {
        /// <summary>
        /// The option keeps only what it is handed, so every field may be null and Ordinal stays 0
        /// until someone sets it.
        /// </summary>
        private string _text;
        private Image _image;
        private object _key;
        private int _ordinal;

        /// <summary>Creates a new object.</summary>
        public MyPanelOption(){}

        /// <summary>Creates a new object.</summary>
        /// <param name="key">Key of the option</param>
        /// <param name="text">Text of the option</param>
        /// <param name="icon">Icon of the option</param>
        public MyPanelOption(object key, string text, Image icon)
        {
            // The key is stored as given and is never checked for null, type or uniqueness against
            // other options.
            _key = key;
            _text = text;
            _image = icon;
        }
		
        /// <summary>External text of the option.</summary>
        public string Text
        {
            set { _text = value; }
            get { return _text; }
        }


        /// <summary>Ordinal of the option.</summary>
        public int Ordinal
        {
            // Nothing here sorts by this value or checks it for duplicates or negative numbers.
            set { _ordinal = value; }
            get { return _ordinal; }
        }


        /// <summary>Icon of the option.</summary>
        public Image Image
        {
            set { _image = value; }
            get { return _image; }
        }

        /// <summary>Key of the option.</summary>
        public object Key
        {
            set {_key = value; }
            get { return _key; }
        }
    }
}

using System.Runtime.CompilerServices;

namespace CardManager.Classes
{
    /// <summary>
    /// Display entry for the file browser; all of its fields are strings set from outside
    /// (the card's file browser: Name the FID, Tag "DF" or "EF", Text its size, Tooltip its path).
    /// </summary>
    public class FileBrowserItem
    {
        private string _Name;
        public string Name
        {
            get => _Name;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Name = value;
            }
        }

        private string _Tag;
        public string Tag
        {
            get => _Tag;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Tag = value;
            }
        }

        private string _Text;
        public string Text
        {
            get => _Text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Text = value;
            }
        }

        private string _Icon;
        public string Icon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Icon = value;
            }
        }

        private string _Tooltip;
        public string Tooltip
        {
            get => _Tooltip;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Tooltip = value;
            }
        }
    }
}

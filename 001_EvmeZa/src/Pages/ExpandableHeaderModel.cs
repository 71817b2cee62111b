/*
 * Holds bindable state for one expandable header: expanded flag, visibility, content color and
 * expand command; setters use SetProperty so bound views get change notifications.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public class ExpandableHeaderModel : ObservableObject
    {
        private bool _isExpand = false;
        /// <summary>
        /// The constructor does not set this, so every header starts hidden (false) until a caller
        /// sets it.
        /// </summary>
        private bool _isVisible;
        private Color _contentColor;
        public bool IsExpand
        {
            get => _isExpand;
            set => SetProperty(ref _isExpand, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public Color ContentColor
        {
            get => _contentColor;
            set => SetProperty(ref _contentColor, value);
        }
        /// <summary>
        /// Unlike the other properties, replacing this command raises no change notification to
        /// bindings.
        /// </summary>
        public Command ExpandedCommand { get; set; }

        public ExpandableHeaderModel(bool isExpand, Color contentColor, Command command)
        {
            IsExpand = isExpand;
            ContentColor = contentColor;
            ExpandedCommand = command;
        }
    }
}

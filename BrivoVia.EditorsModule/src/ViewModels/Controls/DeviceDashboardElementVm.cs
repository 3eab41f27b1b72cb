/*
 * Holds the bindable display state of one dashboard element, raising change notifications through
 * Prism's SetProperty. Its layout values move to and from a Layout model, whose fields are all
 * strings: LoadLayout parses them and SaveLayout formats them back.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public class DeviceDashboardElementVm : BindableBase
    {
        private bool _isSelected;
        private Color _color;
        private string _icon;
        private bool _isFlowBreak;
        private string _groupName;

        public IEventAggregator EventAggregator { get; }
        public Guid Id { get; set; }
        public Guid DeviceModelId { get; set; }

        public bool IsSelected {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private string _colorString;
        private string _elementName;

        public string ElementName {
            get => _elementName;
            set => SetProperty(ref _elementName, value);
        }

        public Color Color {
            get => _color;
            // Every assignment to Color also refreshes ColorString, so the string follows the
            // color. Setting ColorString directly leaves Color unchanged.
            set {
                SetProperty(ref _color, value);
                ColorString = value.ToString();
            }
        }

        public string ColorString
        {
            get => _colorString;
            set => SetProperty(ref _colorString, value);
        }



        public string Icon {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }
        public string GroupName {
            get => _groupName;
            set => SetProperty(ref _groupName, value);
        }

        public bool IsFlowBreak {
            get => _isFlowBreak;
            set => SetProperty(ref _isFlowBreak, value);
        }

        public int Position { get; set; }
        public Guid EditorId { get; set; }

        public DeviceDashboardElementVm(IEventAggregator eventAggregator) {
            EventAggregator = eventAggregator;
        }

        /// <summary>
        /// A null Color, or one ColorConverter cannot parse, keeps the current Color because the
        /// parse exceptions are swallowed. The other fields are always overwritten.
        /// </summary>
        protected void LoadLayout (Layout layout)
        {

            try {
                if (layout.Color != null && ColorConverter.ConvertFromString(layout.Color) is Color color)
                    Color = color;
            } catch (Exception ex) when (ex is ArgumentException || ex is FormatException) {
                // ignored
            }

            Icon = layout.Icon;
            // Only a case-insensitive "true" yields true. Null, "yes" or "1" all give false.
            IsFlowBreak = bool.TryParse(layout.IsFlowBreak, out var isFlowBreak) && isFlowBreak;
            // A null or non-numeric Position falls back to 0. For example, "3" gives 3 and "abc"
            // gives 0.
            Position = int.TryParse(layout.Position, out var position) ? position : 0;
        }

        /// <summary>
        /// Invariant-culture formatting writes values that LoadLayout can parse back, such as
        /// "True" and "12". ElementName and GroupName are not written.
        /// </summary>
        public void SaveLayout (Layout layout) {

            layout.Color = Color.ToString(CultureInfo.InvariantCulture);
            layout.Icon = Icon;
            layout.IsFlowBreak = IsFlowBreak.ToString(CultureInfo.InvariantCulture);
            layout.Position = Position.ToString(CultureInfo.InvariantCulture);

        }
    }
}

/*
 * Describes one cell of a memory view: its byte value, the brush that paints its slot, and whether
 * it is only partly selected. Each property raises change notification through SetProperty, so
 * bound views refresh.
 */
using System.Windows.Media;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public class MemoryUnitVm : BindableBase
    {
        private Brush _slotColor;
        private byte _byteValue;
        private bool _partialSelection;

        public Brush SlotColor
        {
            get => _slotColor;
            set => SetProperty(ref _slotColor, value);
        }

        public byte ByteValue
        {
            get => _byteValue;
            set => SetProperty(ref _byteValue, value);
        }

        public bool PartialSelection
        {
            get => _partialSelection;
            set => SetProperty(ref _partialSelection, value);
        }

        public MemoryUnitVm()
        {
            _partialSelection = false;
        }
    }
}

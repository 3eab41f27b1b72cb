/*
 * Holds one row of a memory view: an address label and the unit view models shown beside it. Both
 * notify bound views when they change.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;


namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public class MemoryRowVm : BindableBase
    {
        private string _address;
        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        /// <summary>
        /// Created once in the constructor; callers fill this collection rather than replace it.
        /// </summary>
        public ObservableCollection<MemoryUnitVm> Units { get; }

        

        public MemoryRowVm()
        {
            Units = new ObservableCollection<MemoryUnitVm>();
        }
    }
}

/*
 * Builds a memory mapping object with fixed sample values: eight columns, a local runtime
 * endpoint, four rows of eight byte units and six tags. Every property is a plain auto-property
 * without change notification, so bindings only see the values set in the constructor. Tags is
 * static, so each new instance replaces the collection that every instance shares.
 * DeleteTagCommand is never assigned and stays null.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.IEC61499;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.ViewModels.MockViewModels
{
    public class MockMemoryMappingVm
    {
        /// <summary>
        /// Set to 8 below, the same as the number of units built in each row.
        /// </summary>
        public uint ColumnCount { get; set; }    


        public ulong MemorySize { get; set; }




        public bool LiveData { get; set; }




        public string ProcessInterface { get; set; }




        public uint RuntimePort { get; set; }




        public string RuntimeIp { get; set; } 

        public ObservableCollection<MemoryRowVm> MemoryRows { get; set; }

        public ObservableCollection<MemoryUnitVm> Units { get; set; }

       
        /// <summary>
        /// Static and reassigned by every constructor call, so the most recent instance decides the
        /// contents for all.
        /// </summary>
        public static ObservableCollection<TagViewModel> Tags { get; set; }


        public ICommand DeleteTagCommand { get; set; }

        public MockMemoryMappingVm()
        {
            ColumnCount = 8;
            MemorySize = 128;
            // Loopback address, so the runtime endpoint points at the local machine.
            RuntimeIp = "127.0.0.1";
            RuntimePort = 61499;
            ProcessInterface = "mockRandom";
            LiveData = false;
            MemoryRows = new ObservableCollection<MemoryRowVm>
            {
                new MemoryRowVm()
                {
                    // Addresses are literal strings, not derived from ColumnCount or the row
                    // position.
                    Address = "0x00000000",
                    Units = {new MemoryUnitVm() {ByteValue = 0}, new MemoryUnitVm(){ByteValue = 1} , new MemoryUnitVm(){ByteValue = 2 }, new MemoryUnitVm(){ByteValue = 3}, new MemoryUnitVm(){ByteValue = 4}, new MemoryUnitVm(){ByteValue = 5},    new MemoryUnitVm(){ByteValue = 6},    new MemoryUnitVm(){ByteValue = 7} }
                },
                new MemoryRowVm()
                {
                    Address = "0x00000010",
                    Units = {new MemoryUnitVm() {ByteValue = 10}, new MemoryUnitVm(){ByteValue = 11} , new MemoryUnitVm(){ByteValue = 12 }, new MemoryUnitVm(){ByteValue = 13}, new MemoryUnitVm(){ByteValue = 14}, new MemoryUnitVm(){ByteValue = 15},    new MemoryUnitVm(){ByteValue = 16},    new MemoryUnitVm(){ByteValue = 17} }
                }, 
                new MemoryRowVm()
                {
                    Address = "0x00000020",
                    Units = {new MemoryUnitVm() {ByteValue = 100}, new MemoryUnitVm(){ByteValue = 101} , new MemoryUnitVm(){ByteValue = 102 }, new MemoryUnitVm(){ByteValue = 103}, new MemoryUnitVm(){ByteValue = 104}, new MemoryUnitVm(){ByteValue = 105},    new MemoryUnitVm(){ByteValue = 106},    new MemoryUnitVm(){ByteValue = 107} }
                },
                new MemoryRowVm()
                {
                    Address = "0x00000000",
                    Units = {new MemoryUnitVm() {ByteValue = 127}, new MemoryUnitVm(){ByteValue = 128} , new MemoryUnitVm(){ByteValue = 128 }, new MemoryUnitVm(){ByteValue = 129}, new MemoryUnitVm(){ByteValue = 254}, new MemoryUnitVm(){ByteValue = 255},    new MemoryUnitVm(){ByteValue = 255},    new MemoryUnitVm(){ByteValue = 255} }
                }


            };

            // Names repeat and nothing here enforces uniqueness; the set covers both the
            // InternalMemory and Mapper value sources.
            Tags = new ObservableCollection<TagViewModel>
            {
                new TagViewModel(){ Name = "Tag1", DataType = StandardDataTypes.INT, ValueSource = TagValueSource.InternalMemory},
                new TagViewModel(){ Name = "Tag long long", DataType = StandardDataTypes.STRING, ValueSource = TagValueSource.InternalMemory},
                new TagViewModel(){ Name = "Tag4", DataType = StandardDataTypes.REAL, ValueSource = TagValueSource.Mapper},
                new TagViewModel(){ Name = "Tag4", DataType = StandardDataTypes.BOOL, ValueSource = TagValueSource.Mapper},
                new TagViewModel(){ Name = "Tag long data type", DataType = StandardDataTypes.TIME, ValueSource = TagValueSource.Mapper},
                new TagViewModel(){ Name = "Tag long data type", DataType = StandardDataTypes.BYTE, ValueSource = TagValueSource.Mapper}
            };
        } 
    } 
}

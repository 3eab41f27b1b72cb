/*
 * Keeps device application elements sorted by Priority and renumbered from 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public class DeviceAppInitSequence : System.Collections.ObjectModel.ObservableCollection<DeviceAppElementVm>
    {
        public bool ReadOnly { get; set; }

        public void SortAndUpdate()
        {
            List<DeviceAppElementVm> sortedList = this.Items.OrderBy(pet => pet.Priority).ToList();

            for (int i = 0; i < sortedList.Count; ++i)
            {
                // Moving items in place raises Move notifications. OrderBy is stable, so ties keep
                // their order: priorities 5, 2, 2 end as 2, 2, 5, then become 1, 2, 3.
                Move(IndexOf(sortedList[i]), i);
            }

            Update();
        }

        public void Update()
        {
            int priority = 1;

            foreach (DeviceAppElementVm item in Items)
            {
                item.Priority = priority++;
            }
        }
    }
}

/*
 * Holds build settings preset as selected with the "Win32" platform; both are plain properties
 * without change notification.
 */
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.ViewModels.MockViewModels
{
    public class MockModuleEditorBuildVm
    {
        public bool IsSelected { get; set; }


        public string SelectedPlatform { get; set; }


        public MockModuleEditorBuildVm()
        {
            IsSelected = true;
            SelectedPlatform = "Win32";
        }
    }
}

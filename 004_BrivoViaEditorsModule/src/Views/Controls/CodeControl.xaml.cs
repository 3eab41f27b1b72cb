using System.Windows;
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// Code control for the gui for writing my scripts in.
    /// </summary>
    public partial class CodeControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Hosts the script editor; layout and bindings live in XAML.
        /// </summary>
        public CodeControl()
        {
            // Loads the XAML; code touching named elements must follow this call.
            InitializeComponent();
        }

        #endregion // Constructor
    }
}

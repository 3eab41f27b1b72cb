namespace BrivoVia.DrmComm.ViewsModels
{
    /// <summary>
    /// The login the user typed in the UserAndPassword prompt; SaveCheckBox asks for it to be
    /// stored in DVM.Config.
    /// </summary>
    public class UserAndPasswordViewModel
    {
        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public bool SaveCheckBox { get; set; }
    }
}

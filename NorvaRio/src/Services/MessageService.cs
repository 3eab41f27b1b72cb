/*
 * Exports, through MEF, the application's user prompts, built mostly on WPF MessageBox. Question
 * methods return true only for the Yes or OK button, so closing the box counts as a refusal.
 * ShowExitError runs the exit command only when OK is chosen. AskForSave fills the imported view
 * model with file names and shows a fresh modal view, then returns the result the view model
 * holds.
 */
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.ViewModels;
using NorvaRio.Views;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;

namespace NorvaRio.Services
{
    [Export(typeof(IMessageService))]
    public class MessageService : IMessageService
    {
        /// <summary>
        /// The same imported instance serves every AskForSave call, so its state is whatever the
        /// latest Setup left.
        /// </summary>
        [Import]
        private SaveFilesViewModel _saveFilesViewModel;

        /// <summary>
        /// A factory is used so each AskForSave call gets a new window, since a closed WPF window
        /// cannot be shown again.
        /// </summary>
        [Import]
        private ExportFactory<SaveFilesView> _saveFilesViewFactory;

        public bool AskYesNoQuestion(string question)
        {
            return MessageBox.Show(question, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public bool AskForDelete(string question, string caption)
        {
            return MessageBox.Show(question, caption, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK;
        }

        public bool AskYesNoQuestion(string question, string caption)
        {
            return MessageBox.Show(question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void ShowError(string message)
        {
            MessageBox.Show(message, null, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowMessage(string message)
        {
            MessageBox.Show(message, null, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowExitError(string message)
        {
            var res = MessageBox.Show(message, null, MessageBoxButton.OKCancel, MessageBoxImage.Error);

            if (res == MessageBoxResult.OK)
            {
                // Cancel leaves the application running; the command receives no parameter.
                ApplicationCommands.Exit.Execute(null);
            }
        }

        public bool AskOkCancelQuestion(string question, string caption)
        {
            return MessageBox.Show(question, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        public bool AskOkCancelQuestion(string question)
        {
            return MessageBox.Show(question, null, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        public MessageBoxResult AskForSave(List<string> filesToSave)
        {
            // Setup must come before the view is created, so the view binds to the current file
            // list.
            _saveFilesViewModel.Setup(filesToSave);
            var fac = _saveFilesViewFactory.CreateExport();
            // ShowDialog blocks until the window closes, so Result is read only after the user has
            // chosen.
            fac.Value.ShowDialog();
            return _saveFilesViewModel.Result;
        }
    }
}

/*
 * Contract for modal user prompts: yes/no, OK/cancel and delete questions that return a bool,
 * error and plain messages, and a save prompt over a list of files that returns a WPF
 * MessageBoxResult.
 */
using System.Collections.Generic;
using System.Windows;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IMessageService
    {
        bool AskYesNoQuestion(string question);
        bool AskYesNoQuestion(string question, string caption);
        bool AskOkCancelQuestion(string question, string caption);
        bool AskOkCancelQuestion(string question);
        bool AskForDelete(string quesiton, string caption);
        void ShowError(string errorMessage);
        void ShowExitError(string message);
        void ShowMessage(string terminationMessage);
        MessageBoxResult AskForSave(List<string> filesToSave);
    }
}

/*
 * Composes the text editor factory, opens a file that does not exist yet, edits it and saves,
 * checking the file contents and the dirty flag at each step.
 */
using System;
using System.IO;
using System.Linq;
using BrivoVia.EditorsModule;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.Infrastructure.Common;
using NorvaRio.Interfaces;
using Prism.Events;
using Xunit;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// The text editor opened for Text documents: it creates a missing file, loads the text and
    /// writes edits back with CRLF line ends.
    /// </summary>
    public class TextEditorTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "edB-" + Guid.NewGuid() + ".txt");

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void TextEditsAreSavedWithCrLf()
        {
            var container = DeviceEditorTests.Compose(new EventAggregator(), typeof(TextEditorFactory), typeof(CodeEditorViewModel));
            // The factory is found by its export contract name, as the shell looks editors up.
            var factory = container.GetExportedValues<IEditorFactory>("EditorFactory").Single();
            Assert.Equal(DocumentType.Text, factory.FactoryType);

            var editor = (CodeEditorViewModel)factory.CreateDocumentEditor();
            // The fresh path names no file, so loading must create it, empty and clean.
            editor.LoadFromFile(_path);
            Assert.True(File.Exists(_path));
            Assert.False(editor.IsDirty);

            editor.CodeDocument.Text = "local a = 1\nreturn a";
            Assert.True(editor.IsDirty);
            editor.OnSave();

            // The LF written into the document comes back from disk as CRLF.
            Assert.Equal("local a = 1\r\nreturn a", File.ReadAllText(_path));
            Assert.False(editor.IsDirty);
        }
    }
}

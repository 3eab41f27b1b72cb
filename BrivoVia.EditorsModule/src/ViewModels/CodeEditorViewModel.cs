/*
 * Edits a text file in an Actipro EditorDocument. Loading creates a missing file empty and
 * attaches the Lua language to files ending in ".lua". The document's modified flag is mirrored
 * into IsDirty, and saving writes with CRLF line endings. Search results from the editor view are
 * passed on through the event aggregator.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.LanguageServices.Implementation;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using BrivoVia.EditorsModule.Actipro;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using NorvaRio.ViewModels;
using Prism.Events;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CodeEditorViewModel : ActiveDocumentViewModel
    {
        /// <summary>
        /// Holds the language from the last SelectLanguageForType call; each call replaces it with
        /// a newly built instance.
        /// </summary>
        private ISyntaxLanguage _luaLanguage;

        public EditorDocument CodeDocument { get; set; }

        [ImportingConstructor]
        public CodeEditorViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            CodeDocument = new EditorDocument();
            // Keeps IsDirty in step with the editor's own modified flag, both when the text
            // changes and when it is saved.
            CodeDocument.IsModifiedChanged += CodeDocument_IsModifiedChanged;
        }

        public void OnViewSearch(object sender, EditorViewSearchEventArgs e)
        {
            // Results are tagged with this document's FileName so a shared results view can tell
            // which document they came from.
            EventAggregator.GetEvent<UpdateSearchResults>().Publish(new SearchResultsInfo
            {
                ResultSet = e.ResultSet,
                DocumentFileName = FileName
            });
        }


        #region synteax highlight

        public override void LoadFromFile(string documentPath)
        {
            base.LoadFromFile(documentPath);
            try
            {
                // A missing file is created empty so that LoadFile has something to read; Close
                // releases the handle straight away.
                if (!File.Exists(documentPath))
                {
                    File.Create(documentPath).Close();
                }

                // GetExtension includes the dot, and == is a case-sensitive ordinal compare, so
                // "script.LUA" gets no Lua language.
                if (Path.GetExtension(documentPath) == ".lua")
                {
                    CodeDocument.Language = SelectLanguageForType(AlgorithmType.Lua);
                }

                CodeDocument.LoadFile(documentPath);
            }
            catch (Exception)
            {
                // A file that cannot be read opens empty and read-only, so no save can write the
                // empty text over it.
                IsReadOnly = true;
            }
        }

        private ISyntaxLanguage SelectLanguageForType(AlgorithmType newType)
        {
            // The relative definition path resolves against the process's current directory, and
            // the language is built anew on every load.
            var languageSerializer = new SyntaxLanguageDefinitionSerializer();
            _luaLanguage = languageSerializer.LoadFromFile(@"Actipro\Lua.langdef");
            // The "--" delimiter lets the editor's comment commands insert Lua line comments.
            _luaLanguage.RegisterLineCommenter(new LineBasedLineCommenter
            {
                StartDelimiter = "--"
            });
            _luaLanguage.RegisterService(new CodeDocumentTaggerProvider<CodeReadOnlyRegionTagger>(typeof(CodeReadOnlyRegionTagger)));
            return _luaLanguage;
        }

       
        #endregion

        public override void OnSave()
        {
            base.OnSave();
            // Lines are always written with CRLF endings, whatever endings the file had when read.
            CodeDocument.SaveFile(FileName, LineTerminator.CarriageReturnNewline);
        }

        #region private methods

        private void CodeDocument_IsModifiedChanged(object sender, EventArgs e)
        {
            IsDirty = CodeDocument.IsModified;
        }
        #endregion
    }
}

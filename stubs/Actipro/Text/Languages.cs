// Stand-in for Actipro's syntax languages (ActiproSoftware.Text, .Text.Implementation,
// .Text.LanguageServices.Implementation): written from this project's callers.
//
// A .langdef file here is plain XML, e.g. <LanguageDefinition Key="Lua" />. It is read, so a
// missing or broken file fails, but nothing in it is kept: the project asks a language only for
// the services registered on it. Nothing here comments lines, so a line commenter is not kept
// either.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ActiproSoftware.Text.LanguageServices.Implementation;

namespace ActiproSoftware.Text
{
    /// <summary>A language: the services registered on it.</summary>
    public interface ISyntaxLanguage
    {
        void RegisterLineCommenter(ILineCommenter lineCommenter);

        /// <summary>Adds a service, e.g. a tagger provider that each document using the language
        /// asks for its tagger.</summary>
        void RegisterService(object service);

        IEnumerable<T> GetServices<T>();
    }
}

namespace ActiproSoftware.Text.LanguageServices.Implementation
{
    /// <summary>Comments lines out and back in (not here: see the top of this file).</summary>
    public interface ILineCommenter
    {
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly List<object> _services = new List<object>();

        public void RegisterLineCommenter(ILineCommenter lineCommenter)
        {
        }

        public void RegisterService(object service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            _services.Add(service);
        }

        public IEnumerable<T> GetServices<T>() => _services.OfType<T>().ToList();
    }

    /// <summary>Reads a language definition file (see the top of this file for its form).</summary>
    public class SyntaxLanguageDefinitionSerializer
    {
        public ISyntaxLanguage LoadFromFile(string path)
        {
            using (var stream = File.OpenRead(TextDocument.ResolvePath(path)))
                XDocument.Load(stream);
            return new SyntaxLanguage();
        }
    }

    /// <summary>Comments each line by putting the delimiter before it (not here: see the top of
    /// this file).</summary>
    public class LineBasedLineCommenter : ILineCommenter
    {
        public string StartDelimiter { get; set; }
    }
}

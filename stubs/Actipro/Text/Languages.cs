// Stand-in for Actipro's syntax languages (ActiproSoftware.Text, .Text.Implementation,
// .Text.LanguageServices.Implementation): written from this project's callers.
//
// A .langdef file here is plain XML naming the language:
//   <LanguageDefinition Key="Lua" />
// (the root element's name is not checked; its Key attribute is required).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ActiproSoftware.Text.LanguageServices.Implementation;

namespace ActiproSoftware.Text
{
    /// <summary>A language: its key, its line commenter and the services registered on it.</summary>
    public interface ISyntaxLanguage
    {
        string Key { get; }

        ILineCommenter LineCommenter { get; }

        void RegisterLineCommenter(ILineCommenter lineCommenter);

        /// <summary>Adds a service, e.g. a tagger provider that each document using the language
        /// asks for its tagger.</summary>
        void RegisterService(object service);

        IEnumerable<T> GetServices<T>();
    }
}

namespace ActiproSoftware.Text.LanguageServices.Implementation
{
    /// <summary>Comments lines out and back in.</summary>
    public interface ILineCommenter
    {
        string Comment(string lines);

        string Uncomment(string lines);
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly List<object> _services = new List<object>();

        public SyntaxLanguage(string key)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public string Key { get; }

        public ILineCommenter LineCommenter { get; private set; }

        public void RegisterLineCommenter(ILineCommenter lineCommenter)
        {
            LineCommenter = lineCommenter;
        }

        public void RegisterService(object service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            _services.Add(service);
        }

        public IEnumerable<T> GetServices<T>() => _services.OfType<T>().ToList();

        public override string ToString() => Key;
    }

    /// <summary>Reads a language definition file (see the top of this file for its form).</summary>
    public class SyntaxLanguageDefinitionSerializer
    {
        public ISyntaxLanguage LoadFromFile(string path)
        {
            XDocument document;
            using (var stream = File.OpenRead(TextDocument.ResolvePath(path)))
                document = XDocument.Load(stream);
            string key = (string)document.Root?.Attribute("Key");
            if (string.IsNullOrWhiteSpace(key))
                throw new InvalidDataException($"The language definition '{path}' has no Key attribute.");
            return new SyntaxLanguage(key);
        }
    }

    /// <summary>Comments each line by putting the delimiter before it.</summary>
    public class LineBasedLineCommenter : ILineCommenter
    {
        public string StartDelimiter { get; set; }

        public string Comment(string lines) =>
            string.Join("\n", lines.Split('\n').Select(line => StartDelimiter + line));

        /// <summary>Removes the delimiter where it starts a line, after any indentation.</summary>
        public string Uncomment(string lines) =>
            string.Join("\n", lines.Split('\n').Select(line =>
            {
                string trimmed = line.TrimStart();
                if (!trimmed.StartsWith(StartDelimiter, StringComparison.Ordinal))
                    return line;
                int indent = line.Length - trimmed.Length;
                return line.Substring(0, indent) + trimmed.Substring(StartDelimiter.Length);
            }));
    }
}

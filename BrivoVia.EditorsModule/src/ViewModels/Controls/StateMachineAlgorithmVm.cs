/*
 * Keeps the view-model side of one function-block algorithm: its name, comment, language type and
 * an editor document holding its code. User edits to the name, comment or code are published as
 * AlgorithmUpdated events, while LoadFromModel sets _internalUpdate so that loading from the model
 * publishes nothing and runs no validation. For script algorithms the code sits between a
 * generated header, which declares a function named after Name, and a fixed footer. A rename
 * rewrites that header inside the document, and SetReadOnlySections then locks the header and
 * footer again through the tagger stored on the document. Name validity is checked against
 * IFunctionBlockService and reported through IDataErrorInfo.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using BrivoVia.EditorsModule.Actipro;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using AlgorithmType = BrivoVia.Infrastructure.Common.AlgorithmType;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
  public class StateMachineAlgorithmVm : BindableBase, IDataErrorInfo
  {
    /// <summary>
    /// Together with FunctionBlockId, identifies this algorithm in every published AlgorithmUpdated
    /// event and in name validation.
    /// </summary>
    [Browsable(false)]
    public Guid Id { get; set; }

    [Browsable(false)]
    public Guid FunctionBlockId { get; set; }

    [ReadOnly(false)]
    [Description("Algorithm name")]
    [Category("Definition")]
    [DisplayName("Name")]
    public string Name
    {
      get { return _name; }
      set
      {
        // Returning early on an unchanged value stops a second validation, header rewrite and
        // event for the same name.
        if (_name == value)
          return;
        SetProperty(ref _name, value);
        // Validation runs after the value is stored, so a rejected name is still kept and only
        // IsError and the "Name" error text report it.
        IsValidName(value);
        UpdateFunctionName();
        UpdateField(AlgorithmFieldType.Name, value);
      }
    }

    [ReadOnly(false)]
    [Description("Descriptoin")]
    [Category("Definition")]
    [DisplayName("Comment")]
    public string Comment
    {
      get { return _comment; }
      set
      {
        if (_comment == value)
          return;
        // Unlike Name, the comment is never validated and is published as it is.
        SetProperty(ref _comment, value);
        UpdateField(AlgorithmFieldType.Comment, value);
      }
    }

    [ReadOnly(true)]
    [Description("Algorithm type")]
    [Category("Definition")]
    [DisplayName("Type")]
    public AlgorithmType Type { get; set; }

    [Browsable(false)]
    public EditorDocument AlgorithmDocument { get; set; }

    // ================================================

    private bool IsError { get; set; }
    private string _name;
    private string _comment;
    /// <summary>
    /// While true, the name check and UpdateField do nothing, so values copied in from the model
    /// are neither checked nor sent back out as updates.
    /// </summary>
    private bool _internalUpdate;
    /// <summary>
    /// Holds the header text last written for the current Name, and is the key UpdateFunctionName
    /// and SetReadOnlySections search for in the document; it stays null until LoadFromTemplate or
    /// LoadFromText sets it.
    /// </summary>
    private string _currentHeader;
    /// <summary>
    /// The {0} slot receives Name, so a name of "Init" yields the line "function Init()".
    /// </summary>
    private const string HeaderTemplate = @"-- lua script to be executed by this algorithm
function {0}()
  -- you have the following methods available for accessing function block's event and data
  -- local IN1 = getValue(""IN1"")
  -- setValue(""OUT1"", value)
  -- setEvent(""EventName"")
  -- require(""examplelib.lua"")
";
    private const string FooterTemplate = @"  collectgarbage() -- forces a garbage collection cycle
end                -- lua script
";
    private readonly IEventAggregator _eventAggregator;
    [Import]
    private IFunctionBlockService _functionBlockService;

    // ================================================

    public ICommand LostFocusCommand { get; set; }

    public StateMachineAlgorithmVm(IEventAggregator eventAggregator, IFunctionBlockService functionBlockService)
    {
      _eventAggregator = eventAggregator;
      _functionBlockService = functionBlockService;
      _internalUpdate = false;      
      AlgorithmDocument = new EditorDocument();
      AlgorithmDocument.IsModifiedChanged += AlgorithmDocumentOnIsModifiedChanged;
      LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
    }

    // ================================================

    private void IsValidName(string value)
    {
      if (_internalUpdate)
        return;
      // Fails both when the service rejects the name for this block and algorithm and when the
      // name is null or empty.
      IsError = !_functionBlockService.IsAlgorithmNameValid(FunctionBlockId, Id, value)
                || string.IsNullOrEmpty(value);
    }

    private void OnLostFocusCommand(string obj)
    {
      string name = obj;
      // When the typed name is invalid, numbered suffixes are tried in order: for "Alg" the loop
      // tests "Alg_1", then "Alg_2", and so on, stopping at the first one the service accepts.
      if (IsError)
      {
        string prefix = obj + "_";
        for (int i = 1; IsError; i++)
        {
          name = prefix + i;
          IsValidName(name);
        }
      }

      // If the chosen name equals the stored one, the Name setter returns at once and nothing is
      // published.
      Name = name;
    }

    private void AlgorithmDocumentOnIsModifiedChanged(object sender, EventArgs e)
    {
      // The whole document text is sent as the new code each time the modified flag changes.
      UpdateField(AlgorithmFieldType.Code, AlgorithmDocument.Text);
      if (AlgorithmDocument.IsModified)
      {
        // Clearing the flag lets the next edit set it to true again, so every later edit raises
        // this handler once more.
        AlgorithmDocument.IsModified = false;
      }
    }

    public void LoadFromModel(Algorithm algorithm)
    {
      // Every setter call in this method is muted by this flag until the end, so a model load
      // produces no update events.
      _internalUpdate = true;
      Id = algorithm.ID;
      Name = algorithm.Name;
      Comment = algorithm.Comment;
      if (algorithm.Item != null)
      {
        // Matching is on the exact runtime type, so an Item of any other type leaves Type and the
        // document text unchanged.
        if (algorithm.Item.GetType() == typeof (ST))
        {
          Type = AlgorithmType.ST;
          ST st = algorithm.Item as ST;
          if (st != null)
          {
            AlgorithmDocument.Text = st.Text;
          }
        }
        else if (algorithm.Item.GetType() == typeof (LD))
        {
          Type = AlgorithmType.FBD;
          LD ld = algorithm.Item as LD;
          if (ld != null)
          {
            AlgorithmDocument.Text = ld.ToString();
          }
        }
        else if (algorithm.Item.GetType() == typeof (FBD))
        {
          // FBD and unknown Other languages are also shown as FBD, like LD.
          Type = AlgorithmType.FBD;
          FBD fbd = algorithm.Item as FBD;
          if (fbd != null)
          {
            AlgorithmDocument.Text = fbd.ToString();
          }
        }
        else if (algorithm.Item.GetType() == typeof (Other))
        {
          Type = AlgorithmType.FBD;
          Other other = algorithm.Item as Other;
          if (other != null)
          {
              // Both checks ignore case, so "cxx" maps to CPP and "LUA" to Lua; any other language
              // keeps FBD.
              if (string.Compare(other.Language, "CXX", StringComparison.InvariantCultureIgnoreCase) == 0)
                  Type = AlgorithmType.CPP;
              if (string.Compare(other.Language, "Lua", StringComparison.InvariantCultureIgnoreCase) == 0)
                  Type = AlgorithmType.Lua;

              // Goes through LoadFromText so the header for the current Name is recorded and a
              // later rename can find it.
              LoadFromText(other.Text);
          }
        }
      }
      _internalUpdate = false;
    }

    public void LoadFromTemplate()
    {
      // Name must already be set, because the function name is baked into the header here.
      _currentHeader = string.Format(HeaderTemplate, Name);
      AlgorithmDocument.Text = _currentHeader;
      AlgorithmDocument.Text += "\n";
      AlgorithmDocument.Text += FooterTemplate;
      SetReadOnlySections();
      // Publishes the generated code straight away, so the new skeleton counts as the algorithm's
      // code without waiting for a user edit.
      UpdateField(AlgorithmFieldType.Code, AlgorithmDocument.Text);
    }

    public void LoadFromText(string text)
    {
        // Only records which header a rename should look for; if the loaded text does not contain
        // it, renames leave the code untouched and no region is locked here.
        _currentHeader = string.Format(HeaderTemplate, Name);
        AlgorithmDocument.Text = text;
    }

    private void UpdateFunctionName()
    {
      if (string.IsNullOrEmpty(_currentHeader))
        return;
      // The old header is kept for the search, and the stored header already follows the new name
      // even when the search fails.
      string oldHeader = _currentHeader;
      _currentHeader = string.Format(HeaderTemplate, Name);
      int startIndex = AlgorithmDocument.CurrentSnapshot.GetText().IndexOf(oldHeader, StringComparison.Ordinal);
      if (startIndex != -1)
      {
        TextSnapshotRange textSnapshotRange = new TextSnapshotRange(AlgorithmDocument.CurrentSnapshot, startIndex,
          startIndex + oldHeader.Length);
        // The read-only regions are rebuilt only after a successful replace, because the old tags
        // cover text that has just been swapped out.
        if (AlgorithmDocument.ReplaceText(TextChangeTypes.Replace, textSnapshotRange, _currentHeader))
        {
          SetReadOnlySections();
        }
      }
    }

    private void UpdateField(AlgorithmFieldType fieldType, string value)
    {
      if (_internalUpdate)
        return;
      AlgorithmInfo information = new AlgorithmInfo
      {
        Id = Id,
        FunctionBlockId = FunctionBlockId,
        FieldType = fieldType,
        NewValue = value
      };
      _eventAggregator.GetEvent<AlgorithmUpdated>().Publish(information);
    }

    public void SetReadOnlySections()
    {
      CodeReadOnlyRegionTagger tagger;
      // Does nothing unless a CodeReadOnlyRegionTagger has been attached to the document
      // properties.
      if (!AlgorithmDocument.Properties.TryGetValue(typeof (CodeReadOnlyRegionTagger), out tagger))
        return;
      // Old regions are removed first, so each call leaves at most one locked header and one
      // locked footer.
      tagger.Clear();
      string documentText = AlgorithmDocument.CurrentSnapshot.GetText();
      int headerStartIndex = documentText.IndexOf(_currentHeader, StringComparison.Ordinal);
      if (headerStartIndex != -1)
      {
        TextSnapshotRange textSnapshotRange = new TextSnapshotRange(AlgorithmDocument.CurrentSnapshot, headerStartIndex,
          headerStartIndex + _currentHeader.Length);
        tagger.Add(textSnapshotRange, new ReadOnlyRegionTag());
      }
      // Searching from the end locks the footer at the bottom of the script rather than an earlier
      // copy of the same text.
      int footerStartIndex = documentText.LastIndexOf(FooterTemplate, StringComparison.Ordinal);
      if (footerStartIndex != -1)
      {
        TextSnapshotRange textSnapshotRange = new TextSnapshotRange(AlgorithmDocument.CurrentSnapshot, footerStartIndex,
          footerStartIndex + FooterTemplate.Length);
        tagger.Add(textSnapshotRange, new ReadOnlyRegionTag());
      }
    }

    public string this[string columnName]
    {
      get
      {
        // Only the "Name" column can report an error; every other column, and a null one, gets
        // null.
        if (columnName != null)
          if (columnName.Equals("Name"))
        {
          return IsError ? "Wrong name" : null;
        }

        return null;
      }
    }

    /// <summary>
    /// Has no setter and is never assigned, so no object-level error is ever reported.
    /// </summary>
    public string Error { get; }
  }
}

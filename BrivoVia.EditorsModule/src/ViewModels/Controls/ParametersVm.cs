/*
 * Holds editable configuration parameters. ParametersVm is a bindable list of ParameterVm rows
 * with a read-only flag, and each ParameterVm mirrors one stored parameter. A row is filled by a
 * LoadFrom overload or LoadFromType. Initialize must then have supplied the event aggregator
 * before any edit, because every property change outside loading publishes ParameterChanged and
 * EditorGotDirty through it. Values are checked against the Range text whenever they are set, and
 * again on lost focus. SaveTo writes the row back to a model object and turns the TransferWebfiles
 * checkbox into text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Interfaces;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;


namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public class ParametersVm : ObservableCollection<ParameterVm>
    {
        public bool ReadOnly { get; set; }
    }

    public class ParameterVm : BindableBase
    {
        private bool _iserror = false;
        private bool _ischecked= false;
        /// <summary>
        /// True while a load method copies values in, so ParameterChanged publishes nothing for
        /// those assignments.
        /// </summary>
        private bool _loading;
        private string _name;
        private string _value;
        private string _comment;
        /// <summary>
        /// Supplied by Initialize rather than imported; every change made outside loading needs it.
        /// </summary>
        private IEventAggregator _eventAggregator;
        private string _range;
        private string _dataType;
        private string _allowedValues;

        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        /// <summary>
        /// Version text whose first dot-separated part selects the range syntax in
        /// IsValueNotInRange.
        /// </summary>
        public string versionnumber { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
                ParameterChanged();
            }
        }
        /// <summary>
        /// Rebuilt from AllowedValues on every read.
        /// </summary>
        public List<string> Values => AllowedValuesList();

        public string Value
        {
            get { return _value; }
            set
            {
                SetProperty(ref _value, value);
                // Validation runs on every assignment, including during loading. The lower bound
                // it returns is ignored here; only IsError is updated.
                var minvalue = string.Empty;
                IsError = IsValueNotInRange(_value, ref minvalue);
                ParameterChanged();
            }
        }

        public ICommand LostFocusCommand { get; set; }

        public ICommand FolderPathBrowsing { get; set; }

        public string Comment
        {
            get { return _comment; }
            set
            {
                SetProperty(ref _comment, value);
                ParameterChanged();
            }
        }

        public string Range
        {
            get { return _range; }
            set
            {
                SetProperty(ref _range, value);
                ParameterChanged();
            }
        }
        public string DataType
        {
            get { return _dataType; }
            set
            {
                SetProperty(ref _dataType, value);
                ParameterChanged();
            }
        }
        public string AllowedValues
        {
            get { return _allowedValues; }
            set
            {
                SetProperty(ref _allowedValues, value);
                ParameterChanged();
            }
        }

        public bool IsError
        {
            get { return _iserror; }
            set { SetProperty(ref _iserror, value); }
        }
        public bool IsChecked
        {
            get { return _ischecked; }
            set { SetProperty(ref _ischecked, value);
                ParameterChanged();
            }
        }
        /// <summary>
        /// Only these three names get a browse button. OnPathBrowsing picks a file for
        /// "Configuration File" and a folder for the other two.
        /// </summary>
        public bool IsButtonVisible
        {
            get
            {
              if (Name == "DocumentRoot" || Name == "WebsocketRoot" || Name == "Configuration File")
              {
                    return true;
              }
                return false;
            }
          
        }
        /// <summary>
        /// TransferWebfiles is shown as a checkbox, and its state lives in IsChecked rather than
        /// Value.
        /// </summary>
        public bool CheckBoxVisibility
        {
            get
            {
                if (Name == "TransferWebfiles")
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Both commands are created here, so they stay null until Initialize runs.
        /// </summary>
        public void Initialize(IEventAggregator eventAggregator,Guid parentId)
        {
            _eventAggregator = eventAggregator;
            ParentId = parentId;
            LostFocusCommand = new ActiproSoftware.Windows.Input.DelegateCommand<string>(OnLostFocusCheckValidation);
            FolderPathBrowsing = new ActiproSoftware.Windows.Input.DelegateCommand<object>(OnPathBrowsing);
        }

        /// <summary>
        /// A confirmed choice is written to Value, which validates it and raises change events.
        /// Cancelling leaves Value unchanged.
        /// </summary>
        private void OnPathBrowsing(object obj)
        {
            if (Name != "Configuration File")
            {
                var dlg = new CommonOpenFileDialog();
                dlg.InitialDirectory = "C:";
                dlg.IsFolderPicker = true;
                if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    Value = dlg.FileName;
                }
            }
            else
            {
                var dlg = new System.Windows.Forms.OpenFileDialog
                {
                    InitialDirectory = "C:",
                    RestoreDirectory = true,
                    Multiselect = false
                };

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Value = dlg.FileName;
                }
            }

           
        }

        /// <summary>
        /// Example: with Range "0-100" and version "1.0", the text "150" sets Value to "0" and
        /// shows the range message. With no Range, nothing is checked.
        /// </summary>
        private void OnLostFocusCheckValidation(string value)
        {
            if (String.IsNullOrEmpty(Range))
                return;
            string minvalue = string.Empty;
            if (IsValueNotInRange(value,ref minvalue))
            {
                Value = minvalue;
                System.Windows.MessageBox.Show($"Please enter {Name} in the range {Range}");
            }
        }

        /// <summary>
        /// Returns true when the value lies outside Range and passes the lower bound out through
        /// minValue. Any exception counts as in range, such as a null Range or version text, or a
        /// first part that is not a number.
        /// </summary>
        private bool IsValueNotInRange(string value, ref string minValue)
        { 
            try
            {
                // Example: "2.3" splits into "2" and "3", so the conversion is 2 and the newer
                // rules with comma ranges apply.
                var conversion = Convert.ToInt32(versionnumber.Split(new string[] { $"." }, StringSplitOptions.RemoveEmptyEntries).ToList()[0]);
                if (conversion >= 2)
                {
                    var splitcomma = Range.Split(new string[] { $"," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (splitcomma.Count > 1)
                    {
                        return RealValidRange(value, splitcomma, ref minValue);
                    }
                    else
                    {
                        // The bounds are split at the first hyphen after the first character, so
                        // "-5-5" yields "-5" and "5".
                        var splithyphen = SplitRangeOnHyphen(Range);
                        return RealValidRange(value, splithyphen, ref minValue);
                    }
                }
                else
                {
                    var range = SplitRangeOnHyphen(Range);
                    return RealValidRange(value, range, ref minValue);
                }
            }
            catch (Exception e)
            {
                return false;
            }

           

        }
        /// <summary>
        /// Parses the value and both bounds as doubles with the current culture. Both bounds are
        /// inclusive. Example: "-3" against "-5" and "5" is in range. A parse failure, or a list
        /// with one entry, counts as out of range and falls back to the first bound.
        /// </summary>
        private bool RealValidRange(string value, List<string> range, ref string minvalue)
        {
            try
            {
                if (String.IsNullOrEmpty(Range))
                    return false;
                var number = double.Parse(value);
                var from = double.Parse(range[0]);
                var to = double.Parse(range[1]);
                minvalue = range[0];
                return number < from || number > to;
            }
            catch (Exception e)
            {
                minvalue = range[0];
                return true;
            }
        }
        /// <summary>
        /// Searching from index 1 lets a leading minus sign belong to the lower bound, so "-5--1"
        /// gives "-5" and "-1". Without such a hyphen, the text is split on every hyphen with empty
        /// parts dropped, so "10" gives one entry.
        /// </summary>
        private static List<string> SplitRangeOnHyphen(string range)
        {
            var index = range.IndexOf('-', 1);
            if (index < 0)
                return range.Split(new string[] { $"-" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            return new List<string> { range.Substring(0, index), range.Substring(index + 1) };
        }

        /// <summary>
        /// A comma-only variant of the check. It needs at least two comma parts and, unlike
        /// RealValidRange, returns no lower bound.
        /// </summary>
        private bool IsNotInRange(string value)
        {
            try
            {
                if (String.IsNullOrEmpty(Range))
                    return false;
                var range = Range.Split(new string[] { $"," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var number = double.Parse(value);
                var from = double.Parse(range[0]);
                var to = double.Parse(range[1]);

                return number < from || number > to;
            }
            catch (Exception e)
            {
                return true;
            }
        }

        /// <summary>
        /// Splits on commas without trimming or dropping empty parts, so "a, b" gives "a" and " b".
        /// A null or empty text gives an empty list.
        /// </summary>
        private List<string> AllowedValuesList()
        {
            var valueList = new List<string>();
            if (!string.IsNullOrEmpty(AllowedValues))
            {
                char[] delimiterChars = { ','};
                valueList = AllowedValues.Split(delimiterChars).ToList();
            }
            return valueList;
        }

        public void LoadFrom(Infrastructure.Models.SC.Parameter entry, string versionNumber)
        {
            // The version and range fields are assigned before Value, so the check in the Value
            // setter sees them.
            _loading = true;
            versionnumber = versionNumber;
            AllowedValues = entry.AllowedValues;
            Range = entry.Range;
            DataType = entry.DataType;
            Id = entry.ID;
            Name = entry.Name;
            Value = entry.Value;
            Comment = entry.Comment;
            if (Name == "TransferWebfiles")
            {
                // The text is parsed straight into the backing field (false if it is not a
                // boolean), which raises no notification. Value is then emptied.
                bool.TryParse(Value, out _ischecked);
                Value = string.Empty;
            }

            _loading = false;
        }

        /// <summary>
        /// For TransferWebfiles this overload writes IsChecked back as the stored text, unless a
        /// value was entered.
        /// </summary>
        public void SaveTo(ref Infrastructure.Models.SC.Parameter parameter)
        {
            parameter.AllowedValues = AllowedValues;
            parameter.Range = Range;
            parameter.DataType = DataType;
            parameter.Name = Name;
            parameter.Value = Value;
            if (Name == "TransferWebfiles" && string.IsNullOrEmpty(Value))
            {
                parameter.Value = IsChecked.ToString();
            }
            parameter.Comment = Comment;
        }

        /// <summary>
        /// Same load sequence as the other LoadFrom, for the unqualified Parameter type, including
        /// the TransferWebfiles handling.
        /// </summary>
        internal void LoadFrom(Parameter param, string versionNumber)
        {
            _loading = true;
            versionnumber = versionNumber;
            AllowedValues = param.AllowedValues;
            Range = param.Range;
            DataType = param.DataType;
            Id = param.ID;
            Name = param.Name;
            Value = param.Value;
            Comment = param.Comment;
            if (Name == "TransferWebfiles")
            {
                bool.TryParse(Value,out _ischecked);
                Value = string.Empty;
            }

            _loading = false;
        }

        /// <summary>
        /// Unlike the other overload, TransferWebfiles here always stores IsChecked as "True" or
        /// "False", replacing any entered value.
        /// </summary>
        public void SaveTo(ref Parameter parameter)
        {
            parameter.Name = Name;
            parameter.Value = Value;
            if (Name == "TransferWebfiles")
            {
                parameter.Value = IsChecked.ToString();
            }
            parameter.Comment = Comment;
            parameter.AllowedValues = AllowedValues;
            parameter.Range = Range;
            parameter.DataType = DataType;
        }

        /// <summary>
        /// Sends the row's Id with its ParentId, then publishes EditorGotDirty for the parent.
        /// </summary>
        private void ParameterChanged()
        {
            if (_loading)
                return;

            _eventAggregator.GetEvent<ParameterChanged>()?.Publish( new ParameterInfo{Id = Id,ParentId =  ParentId});
            _eventAggregator.GetEvent<EditorGotDirty>().Publish(ParentId);
        }

        /// <summary>
        /// Copies a template row into this one under a fresh Id, so every copy is distinct. Unlike
        /// LoadFrom, it does not move a TransferWebfiles value into IsChecked.
        /// </summary>
        public void LoadFromType(ParameterVm type, string versionNumber)
        {
            _loading = true;
            versionnumber = versionNumber;
            AllowedValues = type.AllowedValues;
            Range = type.Range;
            DataType = type.DataType;
            Id = Guid.NewGuid();
            Name = type.Name;
            Value = type.Value;
            Comment = type.Comment;

            _loading = false;
        }
    }
}

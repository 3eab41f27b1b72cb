/*
 * View model for one entry action of a state: an algorithm and an output event, each shown as None
 * when empty. Parent supplies the function block id for ReadOnly and the choice lists, so it must
 * be set before those are read or a setter runs. Every real change calls
 * Parent.PublishUpdatedActions, which sends the state's whole action list again, while
 * LoadFromModel fills the fields without publishing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateActionVm
    {
        [Import]
        IFunctionBlockService _functionBlockService;

        public StateActionsVm Parent { get; set; }

        public bool ReadOnly
        {
            get
            {

                return _functionBlockService.IsReadOnly(Parent.FunctionBlockId);
            }
        }

        /// <summary>
        /// A fresh Guid per instance; the parent finds rows by it when moving or deleting.
        /// </summary>
        public Guid Id { get; }
        private string _algorithm;
        public string Algorithm
        {
            get
            {
                if (!string.IsNullOrEmpty(_algorithm))
                    return _algorithm;
                return NoneString;
                
            }
            set
            {
                // Picking None stores an empty string, and setting the value already held returns
                // without publishing.
                var newValue = value == NoneString ? string.Empty : value;
                if(_algorithm==newValue) return;
                _algorithm = newValue;
                Parent.PublishUpdatedActions();
            }
        }

        public List<string> Algorithms
        {
            get
            {
                var result = new List<string>();
                var fb =_functionBlockService.GetFunctionBlock(Parent.FunctionBlockId);

                if (fb?.Item == null) return result;

                // The exact type must be BasicFB, so subtypes give an empty list; otherwise the
                // list holds the names of its algorithms.
                if (fb.Item == null || fb.Item.GetType() != typeof(Editors.Infrastructure.FBDefinition.BasicFB)) return result;


                var basic = fb.Item as Editors.Infrastructure.FBDefinition.BasicFB;
                if (basic == null) return result;

                result = basic.Algorithm.Select(al => al.Name).ToList();
                return result;
            }
        }

        private string _outEvent;
        public string OutEvent
        {
            get
            {
                if(!string.IsNullOrEmpty(_outEvent))
                    return _outEvent;
                return NoneString;
                
            }
            set
            {
                var newValue = value == NoneString ? string.Empty: value;

                if(_outEvent==newValue) return;
                _outEvent = newValue;
                Parent.PublishUpdatedActions();
            }
        }

        public List<string> OutEvents
        {
            get
            {
                var result =new List<string>();
                var fb =_functionBlockService.GetFunctionBlock(Parent.FunctionBlockId);
                if (fb?.InterfaceList == null) return result;
                // Names of the block's output events; empty when the block or its interface list
                // is missing.
                result = fb.InterfaceList.EventOutputs.Select(ev => ev.Name).ToList();
                return result;
            }
        }

        [ImportingConstructor]
        public StateActionVm()
        {
            Id = Guid.NewGuid();
        }

        public void LoadFromModel(ECAction action)
        {
            _algorithm = action.Algorithm;
            _outEvent=action.Output;
        }
        /// <summary>
        /// Text shown for an empty value; the setters and StateActionsVm.PublishUpdatedActions turn
        /// it back into an empty string.
        /// </summary>
        public static string NoneString = "None";
    }
}

/*
 * Lazily builds the list of AppTarget values and caches it.
 */
using System;
using System.Collections.Generic;
using BrivoVia.Infrastructure.Common;
using System.Linq;

namespace BrivoVia.EditorsModule.Services
{
    public class TypeNamesProvider
    {
        private List<AppTarget> _appTargetList;

        public List<AppTarget> GetAppTargets()
        {
            // Every call returns the same list instance, so changes a caller makes to it show up
            // in later calls.
            return _appTargetList ?? (_appTargetList = Enum.GetValues(typeof(AppTarget)).Cast<AppTarget>().ToList());
        }
    }
}

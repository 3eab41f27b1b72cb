/*
 * Declares UpdateSearchResults, which carries an Actipro ISearchResultSet together with the
 * document file name and the algorithm's Guid and name.
 */
using System;
using Prism.Events;
using ActiproSoftware.Text.Searching;

namespace BrivoVia.EditorsModule.Events
{
    public class SearchResultsInfo
    {
        public ISearchResultSet ResultSet;
        public String DocumentFileName;
        public Guid AlgorithmId;
        public String AlgorithmName;
    }

    public class UpdateSearchResults : PubSubEvent<SearchResultsInfo> { }

}

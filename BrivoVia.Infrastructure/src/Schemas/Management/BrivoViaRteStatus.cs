using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrivoVia.Infrastructure.Management
{
    /// <summary>
    /// The runtime's answer to an application status query, sent as JSON text:
    /// {"Blocks":[{"Name":"App1","ErrorMsg":"NoError"}]}.
    /// </summary>
    public class BrivoViaRteStatus
    {
        public BrivoViaRteStatus()
        {
            Blocks = new List<BrivoViaRteBlockStatus>();
        }

        public List<BrivoViaRteBlockStatus> Blocks { get; set; }

        public static BrivoViaRteStatus Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<BrivoViaRteStatus>(json);
        }
    }

    /// <summary>
    /// One application block on the runtime; ErrorMsg is "NoError" while it runs.
    /// </summary>
    public class BrivoViaRteBlockStatus
    {
        public string Name { get; set; }

        public string ErrorMsg { get; set; }
    }
}

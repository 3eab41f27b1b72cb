/*
 * Plain record of a downloaded object's type, name and download mode.
 */
using System;

namespace BrivoVia.Infrastructure.Types.Runtime.Forte
{
    public class DownloadedForteObject
    {
        public Type         Type;
        public string       Name;
        public DownloadMode DownloadMode;
    }
}

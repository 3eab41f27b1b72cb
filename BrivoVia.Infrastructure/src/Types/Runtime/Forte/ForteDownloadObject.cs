/*
 * Property bag pairing a type with a resource instance and an untyped object instance.
 */
using System;
using BrivoVia.Infrastructure.Types.Runtime.Resource;

namespace BrivoVia.Infrastructure.Types.Runtime.Forte
{
    public class ForteDownloadObject
    {
        public Type     Type     { get; set; }
        public Resource.Resource ResourceInstance { get; set; }
        public Object   ForteObjectInstance { get; set; }
    }
}

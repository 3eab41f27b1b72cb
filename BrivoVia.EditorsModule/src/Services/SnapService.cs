/*
 * Snaps editor coordinates to a grid of 8 units horizontally and 16 vertically while SnapOn is
 * true. When it is false, it truncates them to whole numbers.
 */
using System;
using BrivoVia.EditorsModule.Interfaces;
using System.ComponentModel.Composition;

namespace BrivoVia.EditorsModule.Services
{
    [Export(typeof(ISnapService))]
    public class SnapService : ISnapService
    {
        public SnapService()
        {
            SnapOn = true;
        }

        public int SnapHorizontalValue(double source)
        {
            if(SnapOn)
                return (int) Math.Round(source / 8.0) * 8;
            // The cast truncates toward zero: 7.9 gives 7 and -7.9 gives -7.
            return (int) source;
        }

        public int SnapVerticalValue(double source)
        {
            if (SnapOn)
                return (int)Math.Round(source / 16.0) * 16;
            return (int)source;
        }

        public bool SnapOn { get; set; }

    }
}

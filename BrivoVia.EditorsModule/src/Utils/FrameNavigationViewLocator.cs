/*
 * Resolves views only from this class's own assembly, which it passes to the DevExpress
 * ViewLocator base.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using System.Reflection;

namespace BrivoVia.EditorsModule.Utils
{
    public class FrameNavigationViewLocator : ViewLocator
    {
        public FrameNavigationViewLocator() : base(new Assembly[] { typeof(FrameNavigationViewLocator).Assembly }) { }

    }
}

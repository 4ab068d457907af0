// Stand-in for the VSTO runtime's ribbon types (Microsoft.Office.Tools.Ribbon and
// Microsoft.Office.Tools.Excel): the host builds the ribbon through these and raises its events.
namespace Microsoft.Office.Tools.Ribbon
{
    using System;
    using System.Collections.Generic;

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs { }
    public class RibbonUIEventArgs : EventArgs { }

    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
    }

    public abstract class RibbonBase
    {
        protected RibbonBase(RibbonFactory factory) { Factory = factory; }
        public RibbonFactory Factory { get; }
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;
        /// <summary>What Office does once the ribbon is shown.</summary>
        public void RaiseLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    public class RibbonTab
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup
    {
        public string Name { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Items holds only RibbonButton here, while in VSTO RibbonGroup.Items is an
        /// IList&lt;RibbonControl&gt; that takes any ribbon control.
        /// </summary>
        public List<RibbonButton> Items { get; } = new List<RibbonButton>();
    }

    public class RibbonButton
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public event RibbonControlEventHandler Click;
        /// <summary>What Office does when the user clicks the button.</summary>
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs());
    }
}

namespace Microsoft.Office.Tools.Excel
{
    using Microsoft.Office.Tools.Ribbon;

    public class ApplicationFactory
    {
        public RibbonFactory GetRibbonFactory() => new RibbonFactory();
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Only msoTrue and msoFalse exist in this stub; the Office enum also has msoCTrue,
    /// msoTriStateMixed and msoTriStateToggle.
    /// </summary>
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

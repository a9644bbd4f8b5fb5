// Stand-in for Office's interop assembly Microsoft.Office.Core (part of the stand-in Excel): only the members
// the add-in calls, plus settable state (the controls and which Mso ids are visible) for the example and tests.
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoSyncEventType
    {
        msoSyncEventDownloadInitiated = 0
    }

    public enum MsoShapeType
    {
        msoChart = 3,
        msoPicture = 13
    }

    public class CommandBars
    {
        public List<CommandBarControl> Controls { get; } = new List<CommandBarControl>();

        public HashSet<string> VisibleMso { get; } = new HashSet<string>();

        /// <summary>
        /// The first control with that Id, or null when there is none.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            return Controls.Find(control => Id.Equals(control.Id));
        }

        public bool GetVisibleMso(string idMso)
        {
            return VisibleMso.Contains(idMso);
        }
    }

    public class CommandBarControl
    {
        public int Id { get; set; }

        public bool Enabled { get; set; } = true;
    }
}

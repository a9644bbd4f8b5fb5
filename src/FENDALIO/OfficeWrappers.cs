/*
 * Wraps Office command bars and controls, and declares enum copies of Office and Excel constants.
 * FindControl searches by id alone, passing Type.Missing for the other search arguments. It
 * returns null when nothing matches, otherwise a new CommandBarControl wrapper that holds the COM
 * reference until it is disposed. CommandBarControl exposes only whether the control is enabled.
 */
using System;
using FENDALIO.ComWrappers;
using Office = Microsoft.Office.Core;

namespace FENDALIO.OfficeWrappers
{
    public static class OfficeWrapperEnums
    {
        /// <summary>
        /// Office's MsoShapeType.
        /// </summary>
        public enum ExcelShapeType
        {
            msoChart = 3
        }

        /// <summary>
        /// Excel's XlApplicationInternational for the separators.
        /// </summary>
        public enum ExcelInternationalSeparators
        {
            /// <summary>
            /// These values equal those of XlApplicationInternational, so a cast between the two
            /// enums keeps its meaning.
            /// </summary>
            xlDecimalSeparator = 3,
            xlThousandsSeparator = 4,
            xlListSeparator = 5
        }
    }

    public class CommandBars : ComWrapper<Office.CommandBars, CommandBars>
    {
        /// <summary>
        /// The control with that id, or null when Excel has none.
        /// </summary>
        public CommandBarControl FindControl(int id)
        {
            Office.CommandBarControl control = GetUnsafeComObject().FindControl(Type.Missing, id, Type.Missing, Type.Missing);
            return control == null ? null : CommandBarControl.CreateWrapper(control);
        }

        public bool GetVisibleMso(string idMso)
        {
            return GetUnsafeComObject().GetVisibleMso(idMso);
        }
    }

    public class CommandBarControl : ComWrapper<Office.CommandBarControl, CommandBarControl>
    {
        public bool Enabled
        {
            get { return GetUnsafeComObject().Enabled; }
        }
    }
}

/*
 * Wraps Excel interop objects in ComWrapper subclasses so that each COM reference is released
 * once, when its wrapper is disposed. Application is the entry point: it reads edit mode from a
 * command bar control, the separator settings, and the active workbook, sheet, chart and
 * selection. Selection then checks what the selected object is and hands out typed wrappers
 * (Range, ChartObjects, ChartObject, ShapeRange), and ShapeRange hands out Shape wrappers by
 * index. Each of these members builds a new wrapper on every call, which the caller then owns and
 * disposes, as IsExcelEditMode does with its using blocks.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using FENDALIO.ComWrappers;
using FENDALIO.OfficeWrappers;
using Xl = Microsoft.Office.Interop.Excel;

namespace FENDALIO.ExcelWrappers
{
    public class Application : ComWrapper<Xl.Application, Application>
    {
        private const int FILEMENU = 30002;    // Excel disables its File menu while a cell is being edited.

        /// <summary>
        /// This is the same object GetUnsafeComObject returns, so the same rule applies: the caller
        /// must not release it.
        /// </summary>
        public Xl.Application GetUnsafeApplication()
        {
            return GetUnsafeComObject();
        }

        public bool IsExcelEditMode
        {
            get
            {
                // Both wrappers are disposed when the block ends, even if Enabled throws. A null
                // result from FindControl is allowed in a using statement.
                using (CommandBars commandBars = CommandBars)
                using (CommandBarControl fileMenu = commandBars.FindControl(FILEMENU))
                {
                    // If the control is missing, Excel is not in edit mode. Only a File menu that
                    // is present but disabled counts, so adding control 30002 enabled gives false,
                    // and disabling it gives true.
                    return fileMenu != null && !fileMenu.Enabled;
                }
            }
        }

        public bool UseSystemSeparators
        {
            get { return GetUnsafeComObject().UseSystemSeparators; }
        }

        public string InternationaSeparators(OfficeWrapperEnums.ExcelInternationalSeparators separator)
        {
            // The wrapper enum is cast straight through its numeric value, so its members must
            // carry Excel's own XlApplicationInternational numbers.
            return (string)GetUnsafeComObject().International[(Xl.XlApplicationInternational)separator];
        }

        public bool HasActiveWorkbook()
        {
            // The reference is released at once. The later null check only compares it and never
            // calls into it.
            Xl.Workbook workbook = GetUnsafeComObject().ActiveWorkbook;
            ComWrapperHelperFunctions.SafeComRelease(workbook);
            return workbook != null;
        }

        /// <summary>
        /// False when the active sheet is not a worksheet (a chart sheet) or there is none.
        /// </summary>
        public bool TryGetActiveWorkSheet(out Worksheet worksheet)
        {
            // ActiveSheet is typed object because a chart sheet can be active. The as cast leaves
            // xlWorksheet null in that case, and also when no sheet is active.
            object sheet = GetUnsafeComObject().ActiveSheet;
            Xl.Worksheet xlWorksheet = sheet as Xl.Worksheet;
            worksheet = xlWorksheet == null ? null : Worksheet.CreateWrapper(xlWorksheet);
            if (worksheet == null)
            {
                // No wrapper took the reference, so it is released here. When sheet is null,
                // SafeComRelease skips it.
                ComWrapperHelperFunctions.SafeComRelease(sheet);
            }
            return worksheet != null;
        }

        public bool TryGetActiveChart(out Chart chart)
        {
            Xl.Chart xlChart = GetUnsafeComObject().ActiveChart;
            chart = xlChart == null ? null : Chart.CreateWrapper(xlChart);
            return chart != null;
        }

        /// <summary>
        /// Excel's selection, or null when nothing is selected.
        /// </summary>
        public Selection Selection
        {
            get
            {
                object selection = GetUnsafeComObject().Selection;
                // A new wrapper is made on every read and owns this reference, so reading
                // Selection twice gives two wrappers that must each be disposed.
                return selection == null ? null : Selection.CreateWrapper(selection);
            }
        }

        public CommandBars CommandBars
        {
            get { return CommandBars.CreateWrapper(GetUnsafeComObject().CommandBars); }
        }
    }

    /// <summary>
    /// Whatever Excel has selected: a range, chart objects, drawing objects...
    /// </summary>
    public class Selection : ComWrapper<object, Selection>
    {
        public bool IsXlRange()
        {
            // Tests the type without taking a reference or building a wrapper.
            return GetUnsafeComObject() is Xl.Range;
        }

        public bool TryGetRange(out Range range)
        {
            return TryGet<Xl.Range, Range>(out range);
        }

        public bool TryGetChartObjects(out ChartObjects chartObjects)
        {
            return TryGet<Xl.ChartObjects, ChartObjects>(out chartObjects);
        }

        public bool TryGetChartObject(out ChartObject chartObject)
        {
            return TryGet<Xl.ChartObject, ChartObject>(out chartObject);
        }

        /// <summary>
        /// The ShapeRange of the selected drawing objects, read late-bound; false when the selection has none.
        /// </summary>
        public bool TryGetShapeRange(out ShapeRange shapeRange)
        {
            // The selection stays owned by this wrapper. Only the ShapeRange read from it goes to
            // the new wrapper.
            object selection = GetUnsafeComObject();
            Xl.ShapeRange xlShapeRange;
            try
            {
                // The property is read by reflection because the selection is typed object. A
                // selection type without ShapeRange throws MissingMemberException (which also
                // covers MissingMethodException), and COM can refuse with a COMException. A result
                // that is not an Xl.ShapeRange becomes null through the as cast.
                xlShapeRange = selection.GetType().InvokeMember("ShapeRange", BindingFlags.GetProperty, null, selection, null) as Xl.ShapeRange;
            }
            catch (MissingMemberException)
            {
                xlShapeRange = null;
            }
            catch (COMException)
            {
                xlShapeRange = null;
            }
            shapeRange = xlShapeRange == null ? null : ShapeRange.CreateWrapper(xlShapeRange);
            return shapeRange != null;
        }

        private bool TryGet<TComObject, TWrapper>(out TWrapper wrapper)
            where TComObject : class
            where TWrapper : ComWrapper<TComObject, TWrapper>, new()
        {
            // If the selection is not of the requested type, comObject is null and the method
            // returns false without a wrapper.
            TComObject comObject = GetUnsafeComObject() as TComObject;
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                // The new wrapper is disposed apart from this one, so it takes its own reference.
                IntPtr unknown = Marshal.GetIUnknownForObject(comObject);
                // GetIUnknownForObject adds a native reference, and Release undoes it.
                // GetObjectForIUnknown raises the runtime wrapper's count by one. As a result,
                // each of the two wrappers' ReleaseComObject calls removes only its own share.
                comObject = (TComObject)Marshal.GetObjectForIUnknown(unknown);
                Marshal.Release(unknown);
            }
            // An object that matches the type but is not a COM object is wrapped as it is, and
            // SafeComRelease later leaves it alone.
            wrapper = comObject == null ? null : ComWrapper<TComObject, TWrapper>.CreateWrapper(comObject);
            return wrapper != null;
        }
    }

    public class ShapeRange : ComWrapper<Xl.ShapeRange, ShapeRange>
    {
        public int Count
        {
            get { return GetUnsafeComObject().Count; }
        }

        /// <summary>
        /// The shape at a zero-based index; Excel counts from 1.
        /// </summary>
        public Shape this[int index]
        {
            // Index 0 becomes Item(1), and the last shape is Count - 1. Each call wraps a new
            // Shape.
            get { return Shape.CreateWrapper(GetUnsafeComObject().Item(index + 1)); }
        }
    }

    public class Shape : ComWrapper<Xl.Shape, Shape>
    {
        public OfficeWrapperEnums.ExcelShapeType Type
        {
            // The value is cast through its number, so msoChart (3) must have the same number in
            // ExcelShapeType.
            get { return (OfficeWrapperEnums.ExcelShapeType)GetUnsafeComObject().Type; }
        }
    }

    /// <summary>
    /// These classes add no members. They only give each COM type its own wrapper that releases it
    /// on Dispose.
    /// </summary>
    public class Workbook : ComWrapper<Xl.Workbook, Workbook>
    {
    }

    public class Worksheet : ComWrapper<Xl.Worksheet, Worksheet>
    {
    }

    public class Range : ComWrapper<Xl.Range, Range>
    {
    }

    public class Window : ComWrapper<Xl.Window, Window>
    {
    }

    public class Chart : ComWrapper<Xl.Chart, Chart>
    {
    }

    public class ChartObjects : ComWrapper<Xl.ChartObjects, ChartObjects>
    {
    }

    public class ChartObject : ComWrapper<Xl.ChartObject, ChartObject>
    {
    }
}

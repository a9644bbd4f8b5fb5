// Excel loads the add-in for real; Excel isn't here, so this program does Excel's part and no more: it builds a
// stand-in Excel (stubs/), starts the add-in on it, plays the user and prints what the add-in's subscribers get.
using System;
using FENDALIO.ExcelWrappers;
using LanbeLio.Excel;
using Office = Microsoft.Office.Core;
using Xl = Microsoft.Office.Interop.Excel;

namespace LanbeLio.Excel.Example
{
    public static class Program
    {
        public static void Main()
        {
            Xl.Application excel = new Xl.Application();
            Xl.Worksheet sheet1 = new Xl.Worksheet { Name = "Sheet1" };
            Xl.Worksheet sheet2 = new Xl.Worksheet { Name = "Sheet2" };
            Xl.Range a1 = new Xl.Range { Address = "$A$1" };
            Xl.Workbook book = new Xl.Workbook { Name = "Book1" };
            excel.ActiveWorkbook = book;
            excel.ActiveSheet = sheet1;
            excel.Selection = a1;
            // The stub's International is a plain dictionary, so every separator key read later
            // has to be set here; reading a key left out throws KeyNotFoundException.
            excel.International[Xl.XlApplicationInternational.xlDecimalSeparator] = ",";
            excel.International[Xl.XlApplicationInternational.xlThousandsSeparator] = ".";
            excel.International[Xl.XlApplicationInternational.xlListSeparator] = ";";
            // This control is kept in a variable because EditMode toggles this very object. The
            // stub's FindControl returns the first control whose Id equals the one asked for, so
            // lookups by this Id reach it.
            Office.CommandBarControl fileMenu = new Office.CommandBarControl { Id = 30002 };
            excel.CommandBars.Controls.Add(fileMenu);
            excel.CommandBars.Controls.Add(new Office.CommandBarControl { Id = 857 });

            Application app = Application.CreateWrapper(excel);
            Addin.InitializeDummyMELMEFENAddin(app);
            ApplicationEvents events = Addin.Default.AppEvents;
            events.SheetSelectionChangeEvent += (sh, target) => Console.WriteLine("SheetSelectionChange " + At(sh, target));
            events.SheetChangeEvent += (sh, target) => Console.WriteLine("SheetChange " + At(sh, target));
            // A lambda with a ref parameter must type all its parameters explicitly. Whether
            // setting cancel reaches the Excel side is printed after the matching raise below.
            events.SheetBeforeRightClickEvent += (Worksheet sh, Range target, ref bool cancel) =>
            {
                Console.WriteLine("SheetBeforeRightClick " + At(sh, target) + ", cancelled");
                cancel = true;
            };
            events.WindowActivateEvent += (wb, wn) => Console.WriteLine("WindowActivate " + wb.GetUnsafeComObject().Name + ": " + wn.GetUnsafeComObject().Caption);
            events.WorkbookBeforeSaveEvent += (Workbook wb, bool saveAsUI, ref bool cancel) =>
            {
                Console.WriteLine("WorkbookBeforeSave " + wb.GetUnsafeComObject().Name + ", cancelled");
                cancel = true;
            };
            events.SelectionChangedEvent += () => Console.Write("SelectionChanged; ");
            events.SheetSelectionTypeChange += type => Console.Write("SheetSelectionTypeChange " + type);

            Console.WriteLine("-- Excel raises events");
            // Each call makes the stub's connection point find, on every advised sink, the method
            // whose DispId attribute equals the first number, and invoke it with the remaining
            // arguments in order.
            excel.RaiseEvent(1558, sheet2, a1);
            excel.RaiseEvent(1564, sheet1, a1);
            // The arguments are passed as one array rather than loose, so this same array reaches
            // MethodInfo.Invoke, which writes by-ref results back into it. Index 2 then holds the
            // Cancel value the sink left there.
            object[] rightClick = { sheet1, a1, false };
            excel.RaiseEvent(1560, rightClick);
            Console.WriteLine("Excel gets Cancel = " + rightClick[2]);
            excel.RaiseEvent(1556, book, new Xl.Window { Caption = "Book1:2" });
            // Same pattern: the third element is the by-ref Cancel, read back after the raise.
            object[] save = { book, false, false };
            excel.RaiseEvent(1571, save);
            Console.WriteLine("Excel gets Cancel = " + save[2]);

            Console.WriteLine("-- The user selects");
            // Each selection is printed on one line. Select writes its label with Console.Write,
            // and the selection handlers attached above also use Write, so whatever CheckSelection
            // raises follows the label before the line ends.
            Select(excel, "a range: ", a1);
            Select(excel, "a chart: ", new Xl.ChartObject());
            Select(excel, "two pictures: ", new Xl.DrawingObjects
            {
                ShapeRange = new Xl.ShapeRange(new Xl.Shape { Type = Office.MsoShapeType.msoPicture }, new Xl.Shape { Type = Office.MsoShapeType.msoPicture })
            });
            Select(excel, "nothing: ", null);
            // The previous step left the selection null, so a range is put back before the
            // add-in's own raise.
            excel.Selection = a1;
            Console.Write("RaiseSheetBeforeRightClickEvent: ");
            events.RaiseSheetBeforeRightClickEvent();

            Console.WriteLine("-- ExcelInformation");
            ExcelInformation info = Addin.Default.ExcelInfo;
            // The static overload is given the wrapped Application. The instance overload is
            // called inside EditMode while the file menu is disabled.
            Console.WriteLine("Edit mode: " + ExcelInformation.isExcelEditMode(app) + "; while a cell is edited: " + EditMode(fileMenu, info));
            Console.WriteLine("System separators: " + Separators(info));
            // After this, the same lookups run with Excel set not to use system separators, so the
            // two lines show what ExcelInformation reports in each setting.
            excel.UseSystemSeparators = false;
            Console.WriteLine("Excel's separators: " + Separators(info));
            Console.WriteLine("Sheet size: " + info.RowCountInWorksheet + " x " + info.ColumnCountInWorksheet);
            Console.WriteLine("Excel: " + info.ExcelExeFullPath + " (1033: " + info.EnUsLocaleFolder + ")");
            Console.WriteLine("2003 SP1: " + info.HasExcel2003SP1 + ", 2003 SP2: " + info.HasExcel2003SP2 + ", 2007: " + info.HasExcel2007
                + ", 2007 SP2: " + info.HasExcel2007SP2 + ", needs KB959641: " + info.NeedsExcelKB959641);
            Console.WriteLine("Scenarios enabled: " + info.isExcelScenariosEnabled(app) + "; print preview: " + ExcelInformation.IsInPrintPreview(app));

            Console.WriteLine("-- Disconnect");
            Addin.Default.Dispose();
            excel.RaiseEvent(1558, sheet1, a1);
            Console.WriteLine("Excel raised SheetSelectionChange; nothing arrived.");
        }

        /// <summary>
        /// Builds Excel's sheet!address form from the wrapped stub objects; for example, Sheet1 and
        /// $A$1 give Sheet1!$A$1.
        /// </summary>
        private static string At(Worksheet sheet, Range range)
        {
            return sheet.GetUnsafeComObject().Name + "!" + range.GetUnsafeComObject().Address;
        }

        private static void Select(Xl.Application excel, string what, object selection)
        {
            excel.Selection = selection;
            Console.Write("Selected " + what);
            ApplicationEvents.CheckSelection();
            Console.WriteLine();
        }

        /// <summary>
        /// Disables the control only for the length of the call, then re-enables it so later calls
        /// see it enabled again.
        /// </summary>
        private static bool EditMode(Office.CommandBarControl fileMenu, ExcelInformation info)
        {
            fileMenu.Enabled = false;
            bool editMode = info.isExcelEditMode();
            fileMenu.Enabled = true;
            return editMode;
        }

        /// <summary>
        /// Each separator is quoted so that an empty or blank value stays visible in the output.
        /// </summary>
        private static string Separators(ExcelInformation info)
        {
            return "decimal '" + info.DecimalSeparator + "', thousands '" + info.ThousandsSeparator + "', list '" + info.ListSeparator + "'";
        }
    }
}

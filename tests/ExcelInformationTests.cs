/*
 * Checks ExcelInformation, both through Addin.Default.ExcelInfo and through its static overloads
 * that take the Application wrapper. Each test sets the Excel object's command bar controls,
 * visible Mso ids or separator settings and reads back edit mode, scenarios, print preview,
 * separators, sheet size and version flags.
 */
using System.IO;
using Xunit;
using Office = Microsoft.Office.Core;
using Xl = Microsoft.Office.Interop.Excel;

namespace LanbeLio.Excel.Tests
{
    public class ExcelInformationTests : AddinTestBase
    {
        private ExcelInformation Info
        {
            get { return Addin.Default.ExcelInfo; }
        }

        [Fact]
        public void EditModeIsWhenExcelDisablesItsFileMenu()
        {
            // No control with id 30002 exists yet, so edit mode is false. An enabled control still
            // gives false.
            Assert.False(ExcelInformation.isExcelEditMode(_app));
            Office.CommandBarControl fileMenu = new Office.CommandBarControl { Id = 30002 };
            _excel.CommandBars.Controls.Add(fileMenu);
            Assert.False(Info.isExcelEditMode());

            fileMenu.Enabled = false;

            Assert.True(ExcelInformation.isExcelEditMode(_app));
            Assert.True(Info.isExcelEditMode());
        }

        [Fact]
        public void SeparatorsAreTheSystemsOrExcels()
        {
            _excel.International[Xl.XlApplicationInternational.xlDecimalSeparator] = ",";
            _excel.International[Xl.XlApplicationInternational.xlThousandsSeparator] = "'";
            _excel.International[Xl.XlApplicationInternational.xlListSeparator] = ";";
            // Excel's own separators are set, but while system separators are in use, the first
            // character of each of the user culture's separators is returned instead.
            Assert.Equal(new[] { Info.UserCulture.NumberFormat.NumberDecimalSeparator[0], Info.UserCulture.NumberFormat.NumberGroupSeparator[0], Info.UserCulture.TextInfo.ListSeparator[0] },
                new[] { Info.DecimalSeparator, Info.ThousandsSeparator, Info.ListSeparator });

            _excel.UseSystemSeparators = false;

            // With system separators turned off, Excel's International values are returned, one
            // character each.
            Assert.Equal(new[] { ',', '\'', ';' }, new[] { Info.DecimalSeparator, Info.ThousandsSeparator, Info.ListSeparator });
        }

        [Fact]
        public void SheetSizePathsAndVersionsAreTheRunningExcels()
        {
            // The running executable is the test host (version 15 or later) and stands for Excel.
            Assert.Equal(1048576, Info.RowCountInWorksheet);
            Assert.Equal(16384, Info.ColumnCountInWorksheet);
            Assert.True(File.Exists(Info.ExcelExeFullPath));
            Assert.True(Info.HasExcel2003SP1 && Info.HasExcel2003SP2 && Info.HasExcel2007 && Info.HasExcel2007SP2);
        }

        [Fact]
        public void ScenariosAreEnabledOnlyWhenTheirControlIs()
        {
            // Scenarios count as enabled only when a control with id 857 exists and is enabled.
            // The results run false, then true, then false.
            Assert.False(Info.isExcelScenariosEnabled(_app));
            Office.CommandBarControl scenarios = new Office.CommandBarControl { Id = 857 };
            _excel.CommandBars.Controls.Add(scenarios);
            Assert.True(Info.isExcelScenariosEnabled(_app));

            scenarios.Enabled = false;

            Assert.False(Info.isExcelScenariosEnabled(_app));
        }

        [Fact]
        public void PrintPreviewIsWhenItsTabIsVisible()
        {
            Assert.False(ExcelInformation.IsInPrintPreview(_app));

            // Adding the id to VisibleMso makes GetVisibleMso("TabPrintPreview") return true.
            _excel.CommandBars.VisibleMso.Add("TabPrintPreview");

            Assert.True(ExcelInformation.IsInPrintPreview(_app));
        }
    }
}

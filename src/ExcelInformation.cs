using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;

using FENDALIO.ComWrappers;
using FENDALIO.ExcelWrappers;
using FENDALIO.OfficeWrappers;

namespace LanbeLio.Excel
{
    /// <summary>
    /// Interface to Excel specific functions and meta-data.
    /// </summary>
    public class ExcelInformation
    {
        #region Constants

        private const int EXCELEDITMODE = 30002;    // Id of Excel's "Edit Mode" command bar.
        /// <summary>
        /// Looked up with FindControl in isExcelScenariosEnabled; if the control is absent, that
        /// method returns false.
        /// </summary>
        private const int EXCELSCENARIOMANAGERBUTTON = 857; // Control ID for Scenario button on data tab.

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Only the current culture is captured, and only once; the app argument is not kept. Later
        /// culture changes are not seen by the separator properties.
        /// </summary>
        public ExcelInformation(Application app)
        {
            _userCulture = CultureInfo.CurrentCulture;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Determines if the active cell is in "edit mode".
        /// </summary>
        /// <returns></returns>
        public static bool isExcelEditMode(Application app)
        {
            return app.IsExcelEditMode;
        }


        public bool isExcelEditMode()
        {
            return Addin.Default.GlobalApplicationWapper_DoNotDispose.IsExcelEditMode;
        }

        #endregion Methods

        #region Properties


        private CultureInfo _userCulture;
        public CultureInfo UserCulture
        {
            get { return _userCulture; }
        }

        /// <summary>
        /// Each separator property follows Excel's UseSystemSeparators setting. When it is set, the
        /// culture captured at construction is used; otherwise Excel's own international setting is
        /// used. Only the first character is taken, and an empty string throws
        /// IndexOutOfRangeException.
        /// </summary>
        public char ListSeparator
        {
            get
            {
                return Addin.Default.GlobalApplicationWapper_DoNotDispose.UseSystemSeparators ?
                       _userCulture.TextInfo.ListSeparator[0] :
                       Addin.Default.GlobalApplicationWapper_DoNotDispose.InternationaSeparators(FENDALIO.OfficeWrappers.OfficeWrapperEnums.ExcelInternationalSeparators.xlListSeparator)[0];
            }
        }

        public char DecimalSeparator
        {
            get
            {
                return Addin.Default.GlobalApplicationWapper_DoNotDispose.UseSystemSeparators ?
                       _userCulture.NumberFormat.NumberDecimalSeparator[0] :
                       Addin.Default.GlobalApplicationWapper_DoNotDispose.InternationaSeparators(FENDALIO.OfficeWrappers.OfficeWrapperEnums.ExcelInternationalSeparators.xlDecimalSeparator)[0];
            }
        }

        public char ThousandsSeparator
        {
            get
            {
                return Addin.Default.GlobalApplicationWapper_DoNotDispose.UseSystemSeparators ?
                       _userCulture.NumberFormat.NumberGroupSeparator[0] :
                       Addin.Default.GlobalApplicationWapper_DoNotDispose.InternationaSeparators(FENDALIO.OfficeWrappers.OfficeWrapperEnums.ExcelInternationalSeparators.xlThousandsSeparator)[0];
            }
        }

        public Int32 RowCountInWorksheet
        {
            get
            {
                // For 2007 and later, 65536 << 4 = 1,048,576 rows; for earlier versions, 65,536
                // rows.
                Int32 exp = HasExcel2007 ? 4 : 0;
                return 65536 << exp;
            }
        }

        public Int32 ColumnCountInWorksheet
        {
            get
            {
                // For 2007 and later, 256 << 6 = 16,384 columns; for earlier versions, 256
                // columns.
                Int32 exp = HasExcel2007 ? 6 : 0;
                return 256 << exp;
            }
        }

        public string ExcelExeFullPath
        {
            get { return System.Windows.Forms.Application.ExecutablePath; }
        }

        public string EnUsLocaleFolder
        {
            get { return Path.Combine(ExcelExeRootPath, "1033"); }
        }

        public string ExcelExeRootPath
        {
            get { return Path.GetDirectoryName(ExcelExeFullPath); }
        }

        private static readonly Version _xl2003SP1Ver = new System.Version(11, 0, 6355);
        private static readonly Version _xl2003SP2Ver = new System.Version(11, 0, 6560, 0); // This is actually "11.0.6560.0.  There is some bug in .Net that we are working around here.  Version numbers greater then int16max lose precision, which updates to SP2 do.
        // Not supporting anything below sp2
        private static readonly Version _xl2007KB959641Ver = new Version(12, 0, 6335, 5000);
        private static readonly Version _xl2007SP2Ver = new Version(12, 0, 6425, 1000);
        private static readonly Version _xl2007 = new Version(12, 0, 0);

        /// <summary>
        /// Returns true if the current version of Excel is 2003 SP1 or greater.
        /// </summary>
        public bool HasExcel2003SP1
        {
            get { return IsVersionAtLeast(_xl2003SP1Ver); }
        }

        /// <summary>
        /// Returns true if the current version of Excel is 2003 SP2 or greater.
        /// </summary>
        public bool HasExcel2003SP2
        {
            get { return IsVersionAtLeast(_xl2003SP2Ver); }
        }

        /// <summary>
        /// Returns true if the current version of Excel is 2007 SP2 or greater.
        /// </summary>
        public bool HasExcel2007SP2
        {
            get { return IsVersionAtLeast(_xl2007SP2Ver); }
        }

        /// <summary>
        /// Returns true if the current version of Excel is 2007 or greater.
        /// </summary>
        public bool HasExcel2007
        {
            get { return IsVersionAtLeast(_xl2007); }
        }
        /// <summary>
        /// Do we need to patch excel? No.
        /// </summary>
        public bool NeedsExcelKB959641
        {
            get
            {
                return false;
            }
        }

        private bool IsVersionAtLeast(Version v)
        {
            Version xlVer = new Version(FileVersionInfo.GetVersionInfo(ExcelExeFullPath).FileVersion);
            return xlVer >= v;
        }

        /// <summary>
        /// Determines if the Scenario menu commandbar item is accessible.
        /// 
        /// In some weird cirumstances it aint.
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public bool isExcelScenariosEnabled(Application app)
        {
            // Any COMException, or a missing command bar collection or control, yields false. Only
            // the Enabled state of a control that was found is returned.
            try
            {
                using (CommandBars cmdbars = app.CommandBars)
                {
                    if (cmdbars != null)
                    {
                        using (CommandBarControl scenarios = cmdbars.FindControl(EXCELSCENARIOMANAGERBUTTON))
                        {
                            if (scenarios != null)
                            {
                                return scenarios.Enabled;
                            }
                        }
                    }
                }
            }
            catch (COMException)
            {
            }
            // If out of range or failed in form, just not accessible.
            return false;
        }

        /// <summary>
        /// Determines if Excel is showing the print preview.
        /// </summary>
        /// <returns></returns>
        public static bool IsInPrintPreview(Application app)
        {
            try
            {
                using (CommandBars commandBars = app.CommandBars)
                {
                    if (commandBars != null)
                    {
                        // Reports whether the print preview tab is visible. Null command bars or a
                        // COMException give false.
                        return commandBars.GetVisibleMso("TabPrintPreview");
                    }
                }
            }
            catch (COMException)
            {
            }
            return false;
        }

        #endregion Properties
    }

    #region Excel Object Model

    /// <summary>
    /// Range is the first member, so default(ExcelSelectionType) is Range, not None. Fields that
    /// should start as None must be set explicitly.
    /// </summary>
    public enum ExcelSelectionType
    {
        Range, Chart, Object, None
    }

    #endregion Excel Object Model
}

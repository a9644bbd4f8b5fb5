/*
 * Declares a late-bound COM event interface whose methods receive Excel application events: sheet,
 * workbook, window, pivot table, XML import and export, and sync notifications. Each method is
 * matched to its event by the DispId attribute. A small enum lists kinds of selection.
 */
using System.Runtime.InteropServices;

namespace LanbeLio.Excel
{
	using Excel = Microsoft.Office.Interop.Excel;

	/// <summary>
	/// Because the interface is IDispatch-only, events are delivered through Invoke by dispatch id,
	/// so each DispId, not the method name or order, decides which handler runs.
	/// </summary>
	[Guid("00024413-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface DApplicationEvents
	{
		[DispId(1558)]
		void SheetSelectionChange(Excel.Worksheet Sh, Excel.Range Target);

		[DispId(1563)]
		void SheetCalculate(Excel.Worksheet Sh);

		[DispId(1557)]
		void WindowDeactivate(Excel.Workbook Wb, Excel.Window Wn);

		[DispId(1565)]
		void NewWorkbook(Excel.Workbook Wb);

		[DispId(1564)]
		void SheetChange(Excel.Worksheet Sh, Excel.Range Target);

		/// <summary>
		/// Setting cancel to true in the handler asks Excel to stop the close; the ref parameter
		/// carries that back.
		/// </summary>
		[DispId(1570)]
		void WorkbookBeforeClose(Excel.Workbook Wb, ref bool cancel);

		[DispId(1559)]
		void SheetBeforeDoubleClick(Excel.Worksheet Sh, Excel.Range Target, ref bool Cancel);

		[DispId(1560)]
		void SheetBeforeRightClick(Excel.Worksheet Sh, Excel.Range Target, ref bool Cancel);

		[DispId(1561)]
		void SheetActivate(Excel.Worksheet Sh);

		[DispId(1562)]
		void SheetDeactivate(Excel.Worksheet Sh);

		[DispId(1567)]
		void WorkbookOpen(Excel.Workbook Wb);

		[DispId(1568)]
		void WorkbookActivate(Excel.Workbook Wb);

		[DispId(1569)]
		void WorkbookDeactivate(Excel.Workbook Wb);

		/// <summary>
		/// SaveAsUI is input only, while Cancel is passed by ref so the handler can veto the save.
		/// </summary>
		[DispId(1571)]
		void WorkbookBeforeSave(Excel.Workbook Wb, bool SaveAsUI, ref bool Cancel);

		[DispId(1572)]
		void WorkbookBeforePrint(Excel.Workbook Wb, ref bool Cancel);

		[DispId(1573)]
		void WorkbookNewSheet(Excel.Workbook Wb, Excel.Worksheet Sh);

		[DispId(1574)]
		void WorkbookAddinInstall(Excel.Workbook Wb);

		[DispId(1575)]
		void WorkbookAddinUninstall(Excel.Workbook Wb);

		[DispId(1554)]
		void WindowResize(Excel.Workbook Wb, Excel.Window Wn);

		[DispId(1556)]
		void WindowActivate(Excel.Workbook Wb, Excel.Window Wn);

		/// <summary>
		/// Sh is typed object here rather than Worksheet, so handlers must cast it before use.
		/// </summary>
		[DispId(1854)]
		void SheetFollowHyperlink(object Sh, Excel.Hyperlink Target);

		[DispId(2157)]
		void SheetPivotTableUpdate(Excel.Worksheet Sh, Excel.PivotTable Target);

		[DispId(2160)]
		void WorkbookPivotTableCloseConnection(Excel.Workbook Wb, Excel.PivotTable Target);

		[DispId(2161)]
		void WorkbookPivotTableOpenConnection(Excel.Workbook Wb, Excel.PivotTable Target);

		[DispId(2289)]
		void WorkbookSync(Excel.Workbook Wb, Microsoft.Office.Core.MsoSyncEventType SyncEventType);

		[DispId(2290)]
		void WorkbookBeforeXmlImport(Excel.Workbook Wb, Excel.XmlMap Map, string Url, bool IsRefresh, ref bool Cancel);

		[DispId(2291)]
		void WorkbookAfterXmlImport(Excel.Workbook Wb, Excel.XmlMap Map, bool IsRefresh, Excel.XlXmlImportResult Result);

		[DispId(2292)]
		void WorkbookBeforeXmlExport(Excel.Workbook Wb, Excel.XmlMap Map, string Url, ref bool Cancel);

		[DispId(2293)]
		void WorkbookAfterXmlExport(Excel.Workbook Wb, Excel.XmlMap Map, string Url, Excel.XlXmlExportResult Result);
	}
	/// <summary>
	/// None is the first member, so it is the enum's default value (0) for any unassigned field.
	/// </summary>
	public enum ExcelSelectionType
	{
		None,
		Range,
		Chart,
		Object
	}
}

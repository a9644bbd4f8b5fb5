using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FENDALIO.ExcelWrappers;
using FENDALIO.ComWrappers;
using FENDALIO.OfficeWrappers;
using Office = Microsoft.Office.Core;
using Xl = Microsoft.Office.Interop.Excel;

namespace LanbeLio.Excel
{
    #region ApplicationEvents

    /// <summary>
    /// COM-visible event sink. Excel invokes these methods through IDispatch by DispId, so the
    /// DispId on each handler decides which event it receives, not the method name. Each handler
    /// either wraps its COM arguments in wrappers that are disposed when it returns, or releases
    /// them directly. Subscribers must not keep a wrapper past their callback.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    [ProgId("MELMEFENExcelPluginNet.ApplicationEvents")]
    [Guid("B8430302-9150-419d-82E2-320A212F2F81")]
    public sealed class ApplicationEvents : DApplicationEvents, IDisposable
    {
        /// <summary>
        /// A cookie of 0 means the sink is not advised. SetupConnection and RemoveConnection both
        /// test it, so it must be reset to 0 whenever the sink is unadvised.
        /// </summary>
        private IConnectionPoint m_oConnectionPoint = null;   // the connection point instance for this object (we only have 1 instance of this object)
        private int m_Cookie = 0;    // the connection Cookie for this object.
        /// <summary>
        /// Static, so the last classified selection type is shared by all instances. It is set to
        /// None explicitly because default(ExcelSelectionType) is Range.
        /// </summary>
        private static ExcelSelectionType s_previousType = ExcelSelectionType.None;
        /// <summary>
        /// Static scratch value for CheckSheetSelectionTypeChange. It is reset at the start of
        /// every call and carries nothing between calls.
        /// </summary>
        private static ExcelSelectionType newType;                
        private bool _isClosing;

        #region Delegates

        public delegate void SheetSelectionChangeDelegate(Worksheet Sh, Range Target);
        public delegate void SheetCalculateDelegate(Worksheet Sh);
        public delegate void NewWorkbookDelegate(Microsoft.Office.Interop.Excel.Workbook Wb, ref bool doComRelease);
        public delegate void SelectionChangedDelegate();
        public delegate void WindowResizeDelegate(Workbook wbWrap, Window wnWrap);

        public delegate void SheetChangeDelegate(Worksheet Sh, Range Target);
        public delegate void WindowActivateDelegate(Workbook Wb, Window Wn);
        public delegate void WindowDeactivateDelegate(Workbook Wb, Window Wn);
        public delegate void WorkbookBeforeCloseDelegate(Workbook WbWrap, ref bool cancel);
        public delegate void SheetBeforeDoubleClickDelegate(Worksheet sh, Range target, ref bool cancel);
        public delegate void SheetBeforeRightClickDelegate(Worksheet sh, Range target, ref bool cancel);
        public delegate void SheetActivateDelegate(Worksheet sh);
        public delegate void SheetDeactivateDelegate(Worksheet sh);
        public delegate void WindowActivateNativeDelegate(Application app, Window wn);
        public delegate void WorkbookOpenDelegate(Workbook wbWrap);
        public delegate void WorkbookActivateDelegate(Workbook wbWrap);
        public delegate void WorkbookDeactivateDelegate(Workbook wbWrap);
        public delegate void WorkbookBeforeSaveDelegate(Workbook wbWrap, bool SaveAsUI, ref bool Cancel);
        public delegate void WorkbookNewSheetDelegate(Workbook wbWrap, Worksheet wsWrap);
        public delegate void SheetSelectionTypeChangeDelegate(ExcelSelectionType selectionType);
        public delegate void EditModeToggledDelegate();
        #endregion


        #region Constructors

        public ApplicationEvents()
        {
            m_oConnectionPoint = null;
            m_Cookie = 0;            
        }

        #endregion


        #region Connect to and disconnect from the sink

        /// <summary>
        /// Advises this object on the application's connection point. A nonzero cookie makes repeat
        /// calls a no-op, so a second call does not deliver every event twice. The cast throws
        /// InvalidCastException if app does not implement IConnectionPointContainer.
        /// </summary>
        public void SetupConnection(Microsoft.Office.Interop.Excel.Application app)
        {
            // Montior Sheet Events within the Application
            if (m_Cookie != 0) return; // yes, then there is nothing to do.  

            // This IID selects the outgoing interface, and the DispIds on the handlers below must
            // belong to it.
            Guid oIID_AppEvents = new Guid("00024413-0000-0000-C000-000000000046");
            IConnectionPointContainer oCPC = (IConnectionPointContainer)app;
            oCPC.FindConnectionPoint(ref oIID_AppEvents, out m_oConnectionPoint);
            // From here on Excel holds a reference to this sink and may call any handler, until
            // Unadvise.
            m_oConnectionPoint.Advise(this, out m_Cookie);

        }

        /// <summary>
        /// Unadvise must come before releasing the connection point, since it is a call on that
        /// object. Resetting the cookie makes a second call, or Dispose after RemoveConnection, a
        /// no-op, and lets SetupConnection advise again.
        /// </summary>
        public void RemoveConnection()
        {
            // Remove the AppEvents sink.
            if (m_Cookie != 0)
            {
                m_oConnectionPoint.Unadvise(m_Cookie); // unadvise the sink/events
                ComWrapperHelperFunctions.SafeComRelease(m_oConnectionPoint);  // release the connection, there is no need for us to hold it.
                m_oConnectionPoint = null; // clean up
                m_Cookie = 0; // reset
            }
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            RemoveConnection();
        }

        #endregion

        #region OnSheetSelectionChange
        /// <summary>
        /// Delegate to the Sheet SelectionChange Event.
        /// </summary>
        public event SheetSelectionChangeDelegate SheetSelectionChangeEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetSelectionChange event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_SELECTIONCHANGE" has a hexadecimal value of "0x00000616" and a deximal value of "1558".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_SELECTIONCHANGE = DISPID_APPLICATIONEVENTS_MIN + 2;
        /// the Excel SCODE is calculated as 1558 - 2 = 1556.
        /// </summary>
        [DispId(1558)]
        public void SheetSelectionChange(Xl.Worksheet Sh, Xl.Range Target)
        {

            // Both wrappers are disposed when the subscribers return. A subscriber that needs the
            // sheet or range later must obtain its own reference.
            using (Worksheet workSheet = Worksheet.CreateWrapper(Sh))
            using (Range range = Range.CreateWrapper(Target))
            {
                if (SheetSelectionChangeEvent != null)
                    SheetSelectionChangeEvent(workSheet, range);
            }
        }

        #endregion


        #region OnSetCalculate
        /// <summary>
        /// Delegate to the Sheet Calculate Event.
        /// </summary>
        public event SheetCalculateDelegate SheetCalculateEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetCalculate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_CALCULATE" has a hexadecimal value of "0x0000061B" and a deximal value of "1563".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_CALCULATE = DISPID_APPLICATIONEVENTS_MIN + 7;
        /// the Excel SCODE is calculated as 1563 - 7 = 1556.
        /// </summary>
        [DispId(1563)]
        public void SheetCalculate(Xl.Worksheet Sh)
        {
            using (Worksheet workSheet = Worksheet.CreateWrapper(Sh))
            {
                if (SheetCalculateEvent != null)
                    SheetCalculateEvent(workSheet);
            }
        }

        #endregion

        #region OnWindowActivate
        /// <summary>
        /// Delegate to the Window Activate Event.
        /// </summary>
        public event WindowActivateDelegate WindowActivateEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WindowActivate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WINDOWACTIVATE" has a hexadecimal value of "0x00000614" and a deximal value of "1556".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WINDOWACTIVATE = DISPID_APPLICATIONEVENTS_MIN + 0;
        /// the Excel SCODE is calculated as 1556 - 0 = 1556.
        /// </summary>
        [DispId(1556)]
        public void WindowActivate(Xl.Workbook Wb, Xl.Window Wn)
        {
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            using (Window window = Window.CreateWrapper(Wn))
            {
                if (WindowActivateEvent != null)
                    WindowActivateEvent(workbook, window);
            }
        }

        #endregion


        #region OnWindowDeactivate
        /// <summary>
        /// Delegate to the Window Deactivate Event.
        /// </summary>
        public event WindowDeactivateDelegate WindowDeactivateEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WindowDeactivate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WINDOWDEACTIVATE" has a hexadecimal value of "0x00000615" and a deximal value of "1557".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WINDOWDEACTIVATE = DISPID_APPLICATIONEVENTS_MIN + 1;
        /// the Excel SCODE is calculated as 1557 - 1 = 1556.
        /// </summary>
        [DispId(1557)]
        public void WindowDeactivate(Xl.Workbook Wb, Xl.Window Wn)
        {
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            using (Window window = Window.CreateWrapper(Wn))
            {
                if (WindowDeactivateEvent != null)
                    WindowDeactivateEvent(workbook, window);
            }
        }
        #endregion


        #region OnNewWorkbook
        /// <summary>
        /// Delegate to the NewWorkbook Event.
        /// </summary>
        public event NewWorkbookDelegate NewWorkbookEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::NewWorkbook event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_NEWWORKBOOK" has a hexadecimal value of "0x0000061D" and a deximal value of "1565".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_NEWWORKBOOK = DISPID_APPLICATIONEVENTS_MIN + 9;
        /// the Excel SCODE is calculated as 1565 - 9 = 1556.
        /// </summary>
        [DispId(1565)]
        public void NewWorkbook(Xl.Workbook Wb)
        {
            // Unlike the other events, subscribers get the raw Workbook. A subscriber that keeps
            // it sets doComRelease to false. Otherwise it is released in finally, also when a
            // subscriber throws or when there are no subscribers.
            bool doComRelease = true;
            try
            {
                if (NewWorkbookEvent != null)
                    NewWorkbookEvent(Wb, ref doComRelease);
            }
            finally
            {
                if (doComRelease)
                {
                    ComWrapperHelperFunctions.SafeComRelease(Wb);
                }
            }
        }
        #endregion


        #region OnSheetChange
        /// <summary>
        /// Delegate to the Sheet Change Event.
        /// </summary>
        public event SheetChangeDelegate SheetChangeEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetChange event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_CHANGE" has a hexadecimal value of "0x0000061C" and a deximal value of "1564".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_CHANGE = DISPID_APPLICATIONEVENTS_MIN + 8;
        /// the Excel SCODE is calculated as 1564 - 8 = 1556.
        /// </summary>
        [DispId(1564)]
        public void SheetChange(Xl.Worksheet nativeWorksheet, Xl.Range target)
        {
            using (Worksheet sheet = Worksheet.CreateWrapper(nativeWorksheet))
            using (Range range = Range.CreateWrapper(target))
            {
                // Goes through the public overload, so code that already holds wrappers can raise
                // SheetChangeEvent without COM arguments.
                SheetChange(sheet, range);
            }
        }

        public void SheetChange(Worksheet sheet, Range target)
        {
            if(SheetChangeEvent != null)
                SheetChangeEvent(sheet, target);
        }
        #endregion

        #region OnWorkbookBeforeClose
        /// <summary>
        /// Delegate to the Workbook Before Close Event.
        /// </summary>
        public event WorkbookBeforeCloseDelegate WorkbookBeforeCloseEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookBeforeClose event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKBEFORECLOSE" has a hexadecimal value of "0x00000622" and a deximal value of "1570".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKBEFORECLOSE = DISPID_APPLICATIONEVENTS_MIN + 14;
        /// the Excel SCODE is calculated as 1570 - 14 = 1556.
        /// </summary>
        [DispId(1570)]
        public void WorkbookBeforeClose(Xl.Workbook Wb, ref bool cancel)
        {
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            {
                // Cancel is passed by ref, so a subscriber that sets it to true hands that value
                // back to Excel through the event call.
                if (WorkbookBeforeCloseEvent != null)
                    WorkbookBeforeCloseEvent(workbook, ref cancel);
            }
        }
        #endregion

        #region OnSheetBeforeDoubleClick
        /// <summary>
        /// Delegate to the Sheet Before Double Click Event.
        /// </summary>
        public event SheetBeforeDoubleClickDelegate SheetBeforeDoubleClickEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetBeforeDoubleClick event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_BEFOREDOUBLECLICK" has a hexadecimal value of "0x00000617" and a deximal value of "1559".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_BEFOREDOUBLECLICK = DISPID_APPLICATIONEVENTS_MIN + 3;
        /// the Excel SCODE is calculated as 1559 - 3 = 1556.
        /// </summary>
        [DispId(1559)]
        public void SheetBeforeDoubleClick(Xl.Worksheet Sh, Xl.Range Target, ref bool Cancel)
        {
            using (Worksheet workSheet = Worksheet.CreateWrapper(Sh))
            using (Range range = Range.CreateWrapper(Target))
            {
                if (SheetBeforeDoubleClickEvent != null)
                    SheetBeforeDoubleClickEvent(workSheet, range, ref Cancel);
            }
        }
        #endregion

        #region OnSheetBeforeRightClick
        /// <summary>
        /// Delegate to the Sheet Before Right Click Event.
        /// </summary>
        public event SheetBeforeRightClickDelegate SheetBeforeRightClickEvent;        

        /// <summary>
        /// Need to raise this delegate manually because this event does not fire if the documnet is protected.
        /// Assuming that newly added range will be the active selection (might need to revise in the future).
        /// 
        /// There's a tendency to Raise this event to the main thread when  this event is not intented to be raise by main thread.
        /// E.G a user is right-clicking while inside the scenario manager.
        /// The main thread will then do a selectionhistory operation because we think a user has selected a new range.
        /// This then causes the Active worksheet may be different from the selectionhistory, causing a crash.
        /// </summary>
        public void RaiseSheetBeforeRightClickEvent()
        {            
            // Raises SheetBeforeRightClickEvent from the active sheet and the current selection
            // instead of from Excel's arguments. Nothing is raised when there is no active
            // worksheet, no selection, or a selection that is not a range.
            Worksheet workSheet = null;
            Range range = null;
            // Nothing here reads cancel after the subscribers return, so setting it has no effect
            // on this manual raise.
            bool cancel = false;
            
            // The using statement below is the body of this if, so the selection is read only once
            // an active worksheet was found.
            if(Addin.Default.GlobalApplicationWapper_DoNotDispose.TryGetActiveWorkSheet(out workSheet))
            using (Selection selection = Addin.Default.GlobalApplicationWapper_DoNotDispose.Selection)
            {
                if (selection != null && selection.TryGetRange(out range))
                {
                    // The sheet and range wrappers are disposed after the subscribers return.
                    using (workSheet)
                    using (range)
                    {
                        if (SheetBeforeRightClickEvent != null)
                            SheetBeforeRightClickEvent(workSheet, range, ref cancel);
                    }
                }
            }
        }

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetBeforeRightClick event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_BEFORERIGHTCLICK" has a hexadecimal value of "0x00000618" and a deximal value of "1560".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_BEFORERIGHTCLICK = DISPID_APPLICATIONEVENTS_MIN + 4;
        /// the Excel SCODE is calculated as 1560 - 4 = 1556.
        /// </summary>
        [DispId(1560)]
        public void SheetBeforeRightClick(Xl.Worksheet Sh, Xl.Range Target, ref bool Cancel)
        {
            using (Worksheet workSheet = Worksheet.CreateWrapper(Sh))
            using (Range range = Range.CreateWrapper(Target))
            {
                if (SheetBeforeRightClickEvent != null)
                    SheetBeforeRightClickEvent(workSheet, range, ref Cancel);
            }
        }
        #endregion

        #region OnSheetActivate
        /// <summary>
        /// Delegate to the Sheet Activate Event.
        /// </summary>
        public event SheetActivateDelegate SheetActivateEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetActivate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_SHEETACTIVATE" has a hexadecimal value of "0x00000619" and a deximal value of "1561".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_SHEETACTIVATE = DISPID_APPLICATIONEVENTS_MIN + 5;
        /// the Excel SCODE is calculated as 1561 - 5 = 1556.
        /// </summary>
        [DispId(1561)]
        public void SheetActivate(Xl.Worksheet Sh)
        {
            // Any exception, whether from wrapping Sh or from a subscriber, is swallowed, so a
            // failing subscriber is never reported to Excel.
            try
            {
                using (Worksheet workSheet = Worksheet.CreateWrapper(Sh))
                {
                    if (SheetActivateEvent != null)
                        SheetActivateEvent(workSheet);
                }
            }
            catch (Exception)
            {
                // MSDN states that this event can be tricky at edge cases, and specifically they looked into charts.  If you get issues here, simply catch the error and go silent.
            }
        }
        #endregion

        #region OnSheetDeactivate
        /// <summary>
        /// Delegate to the Sheet Deactivate Event.
        /// </summary>
        public event SheetDeactivateDelegate SheetDeactivateEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetDeactivate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_SHEETDEACTIVATE" has a hexadecimal value of "0x0000061A" and a deximal value of "1562".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_SHEETDEACTIVATE = DISPID_APPLICATIONEVENTS_MIN + 6;
        /// the Excel SCODE is calculated as 1562 - 6 = 1556.
        /// </summary>
        [DispId(1562)]
        public void SheetDeactivate(Xl.Worksheet Sh)
        {
            // As in SheetActivate, every exception is dropped silently, including those thrown by
            // subscribers.
            try
            {
                using (Worksheet workSheet = Worksheet.CreateWrapper(Sh))
                {
                    if (SheetDeactivateEvent != null)
                        SheetDeactivateEvent(workSheet);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region OnWorkbookOpen
        /// <summary>
        /// Delegate to the Workbook Open Event.
        /// </summary>
        public event WorkbookOpenDelegate WorkbookOpenEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookOpen event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKOPEN" has a hexadecimal value of "0x0000061F" and a deximal value of "1567".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKOPEN = DISPID_APPLICATIONEVENTS_MIN + 11;
        /// the Excel SCODE is calculated as 1567 - 11 = 1556.
        /// </summary>
        [DispId(1567)]
        public void WorkbookOpen(Xl.Workbook workbook)
        {
            using (Workbook wbWrap = Workbook.CreateWrapper(workbook))
            {
                if (WorkbookOpenEvent != null)
                    WorkbookOpenEvent(wbWrap);
            }
        }
        #endregion

        #region OnWorkbookActivate
        /// <summary>
        /// Delegate to the Workbook Activate Event.
        /// </summary>
        public event WorkbookActivateDelegate WorkbookActivateEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookActivate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKACTIVATE" has a hexadecimal value of "0x00000620" and a deximal value of "1568".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKACTIVATE = DISPID_APPLICATIONEVENTS_MIN + 12;
        /// the Excel SCODE is calculated as 1568 - 12 = 1556.
        /// </summary>
        [DispId(1568)]
        public void WorkbookActivate(Xl.Workbook Wb)
        {            
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            {
                if (WorkbookActivateEvent != null)
                    WorkbookActivateEvent(workbook);
            }
        }
        #endregion

        #region OnWorkbookDeactivate
        /// <summary>
        /// Delegate to the Workbook Deactivate Event.
        /// </summary>
        public event WorkbookDeactivateDelegate WorkbookDeactivateEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookDeactivate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKDEACTIVATE" has a hexadecimal value of "0x00000621" and a deximal value of "1569".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKDEACTIVATE = DISPID_APPLICATIONEVENTS_MIN + 13;
        /// the Excel SCODE is calculated as 1569 - 13 = 1556.
        /// </summary>
        [DispId(1569)]
        public void WorkbookDeactivate(Xl.Workbook Wb)
        {
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            {
                if (WorkbookDeactivateEvent != null)
                    WorkbookDeactivateEvent(workbook);
            }
        }
        #endregion

        #region OnWorkbookBeforeSave
        /// <summary>
        /// Delegate to the Workbook Before Save Event.
        /// </summary>
        public event WorkbookBeforeSaveDelegate WorkbookBeforeSaveEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookBeforeSave event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKBEFORESAVE" has a hexadecimal value of "0x00000623" and a deximal value of "1571".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKBEFORESAVE = DISPID_APPLICATIONEVENTS_MIN + 15;
        /// the Excel SCODE is calculated as 1571 - 15 = 1556.
        /// </summary>
        [DispId(1571)]
        public void WorkbookBeforeSave(Xl.Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            {
                if (WorkbookBeforeSaveEvent != null)
                    WorkbookBeforeSaveEvent(workbook, SaveAsUI, ref Cancel);
            }
        }
        #endregion

        #region OnWorkbookBeforePrint
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookBeforePrint event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKBEFOREPRINT" has a hexadecimal value of "0x00000624" and a deximal value of "1572".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKBEFOREPRINT = DISPID_APPLICATIONEVENTS_MIN + 16;
        /// the Excel SCODE is calculated as 1572 - 16 = 1556.
        /// </summary>
        [DispId(1572)]
        public void WorkbookBeforePrint(Xl.Workbook Wb, ref bool Cancel)
        {
            // No event is exposed for this. The handler exists only to release the workbook Excel
            // passed in, and the same holds for the other release-only handlers below.
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookNewSheet
        /// <summary>
        /// Delegate to the Workbook New Sheet Event.
        /// </summary>
        public event WorkbookNewSheetDelegate WorkbookNewSheetEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookNewSheet event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKNEWSHEET" has a hexadecimal value of "0x00000625" and a deximal value of "1573".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKNEWSHEET = DISPID_APPLICATIONEVENTS_MIN + 17;
        /// the Excel SCODE is calculated as 1573 - 17 = 1556.
        /// </summary>
        [DispId(1573)]
        public void WorkbookNewSheet(Xl.Workbook Wb, Xl.Worksheet Sh)
        {
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            using (Worksheet workSheet = Worksheet.CreateWrapper(Sh))
            {
                if (WorkbookNewSheetEvent != null)
                    WorkbookNewSheetEvent(workbook, workSheet);
            }
        }
        #endregion

        #region OnWorkbookAddinInstall
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookAddinInstall event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKADDININSTALL" has a hexadecimal value of "0x00000626" and a deximal value of "1574".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKADDININSTALL = DISPID_APPLICATIONEVENTS_MIN + 18;
        /// the Excel SCODE is calculated as 1574 - 18 = 1556.
        /// </summary>
        [DispId(1574)]
        public void WorkbookAddinInstall(Xl.Workbook Wb)
        {
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookAddinUninstall
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookAddinUninstall event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WORKBOOKADDINUNINSTALL" has a hexadecimal value of "0x00000627" and a deximal value of "1575".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WORKBOOKADDINUNINSTALL = DISPID_APPLICATIONEVENTS_MIN + 19;
        /// the Excel SCODE is calculated as 1575 - 19 = 1556.
        /// </summary>
        [DispId(1575)]
        public void WorkbookAddinUninstall(Xl.Workbook Wb)
        {
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion       

        #region OnWindowResize
        /// <summary>
        /// Delegate to the Sheet Window ResizeEvent.
        /// </summary>
        public event WindowResizeDelegate WindowResizeEvent;

        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WindowResize event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_WINDOWRESIZE" has a hexadecimal value of "0x00000612" and a deximal value of "1554".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_WINDOWRESIZE = DISPID_APPLICATIONEVENTS_MIN + -2;
        /// the Excel SCODE is calculated as 1554 - -2 = 1556.
        /// </summary>
        [DispId(1554)]
        public void WindowResize(Xl.Workbook Wb, Xl.Window Wn)
        {
            using (Workbook workbook = Workbook.CreateWrapper(Wb))
            using (Window window = Window.CreateWrapper(Wn))
            {
                if (WindowResizeEvent != null)
                    WindowResizeEvent(workbook, window);
            }
        }
        #endregion

        #region OnSheetFollowHyperlink
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetFollowHyperlink event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_FOLLOWHYPERLINK" has a hexadecimal value of "0x0000073E" and a deximal value of "1854".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_FOLLOWHYPERLINK = DISPID_APPLICATIONEVENTS_MIN + 298;
        /// the Excel SCODE is calculated as 1854 - 298 = 1556.
        /// </summary>
        [DispId(1854)]
        public void SheetFollowHyperlink(object Sh, Xl.Hyperlink Target)
        {
            ComWrapperHelperFunctions.SafeComRelease(Target);
        }
        #endregion

        #region OnSheetPivotTableUpdate
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::SheetPivotTableUpdate event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_PIVOTTABLEUPDATE" has a hexadecimal value of "0x0000086D" and a deximal value of "2157".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_PIVOTTABLEUPDATE = DISPID_APPLICATIONEVENTS_MIN + 601;
        /// the Excel SCODE is calculated as 2157 - 601 = 1556.
        /// </summary>
        [DispId(2157)]
        public void SheetPivotTableUpdate(Xl.Worksheet Sh, Xl.PivotTable Target)
        {
            ComWrapperHelperFunctions.SafeComRelease(Target);
            ComWrapperHelperFunctions.SafeComRelease(Sh);
        }
        #endregion

        #region OnWorkbookPivotTableCloseConnection
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookPivotTableCloseConnection event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_PIVOTTABLECLOSECONNECTION" has a hexadecimal value of "0x00000870" and a deximal value of "2160".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_PIVOTTABLECLOSECONNECTION = DISPID_APPLICATIONEVENTS_MIN + 604;
        /// the Excel SCODE is calculated as 2160 - 604 = 1556.
        /// </summary>
        [DispId(2160)]
        public void WorkbookPivotTableCloseConnection(Xl.Workbook Wb, Xl.PivotTable Target)
        {
            ComWrapperHelperFunctions.SafeComRelease(Target);
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookPivotTableOpenConnection
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookPivotTableOpenConnection event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_PIVOTTABLEOPENCONNECTION" has a hexadecimal value of "0x00000871" and a deximal value of "2161".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_PIVOTTABLEOPENCONNECTION = DISPID_APPLICATIONEVENTS_MIN + 605;
        /// the Excel SCODE is calculated as 2161 - 605 = 1556.
        /// </summary>
        [DispId(2161)]
        public void WorkbookPivotTableOpenConnection(Xl.Workbook Wb, Xl.PivotTable Target)
        {
            ComWrapperHelperFunctions.SafeComRelease(Target);
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookSync
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookSync event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_SYNC" has a hexadecimal value of "0x000008F1" and a deximal value of "2289".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_SYNC = DISPID_APPLICATIONEVENTS_MIN + 733;
        /// the Excel SCODE is calculated as 2289 - 733 = 1556.
        /// </summary>
        [DispId(2289)]
        public void WorkbookSync(Xl.Workbook Wb, Office.MsoSyncEventType SyncEventType)
        {
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookBeforeXmlImport
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookBeforeXmlImport event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_BEFORE_XMLIMPORT" has a hexadecimal value of "0x000008F2" and a deximal value of "2290".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_BEFORE_XMLIMPORT = DISPID_APPLICATIONEVENTS_MIN + 734;
        /// the Excel SCODE is calculated as 2290 - 734 = 1556.
        /// </summary>
        [DispId(2290)]
        public void WorkbookBeforeXmlImport(Xl.Workbook Wb, Xl.XmlMap Map, String Url, bool IsRefresh, ref bool Cancel)
        {
            // Url and the flags are plain values; only the COM arguments are released.
            ComWrapperHelperFunctions.SafeComRelease(Map);
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookAfterXmlImport
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookAfterXmlImport event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_AFTER_XMLIMPORT" has a hexadecimal value of "0x000008F3" and a deximal value of "2291".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_AFTER_XMLIMPORT = DISPID_APPLICATIONEVENTS_MIN + 735;
        /// the Excel SCODE is calculated as 2291 - 735 = 1556.
        /// </summary>
        [DispId(2291)]
        public void WorkbookAfterXmlImport(Xl.Workbook Wb, Xl.XmlMap Map, bool IsRefresh, Xl.XlXmlImportResult Result)
        {
            ComWrapperHelperFunctions.SafeComRelease(Map);
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookBeforeXmlExport
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookBeforeXmlExport event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_BEFORE_XMLEXPORT" has a hexadecimal value of "0x000008F4" and a deximal value of "2292".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_BEFORE_XMLEXPORT = DISPID_APPLICATIONEVENTS_MIN + 736;
        /// the Excel SCODE is calculated as 2292 - 736 = 1556.
        /// </summary>
        [DispId(2292)]
        public void WorkbookBeforeXmlExport(Xl.Workbook Wb, Xl.XmlMap Map, String Url, ref bool Cancel)
        {
            ComWrapperHelperFunctions.SafeComRelease(Map);
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region OnWorkbookAfterXmlExport
        /// <summary>
        /// The Marshalling attribute DispId refers to the MS Excel SCODE of Application::WorkbookAfterXmlExport event.
        /// "CIQPLUGIN.CIQAPPLICATIONEVENTS_EVENT_AFTER_XMLEXPORT" has a hexadecimal value of "0x000008F5" and a deximal value of "2293".
        /// As the value is enumerated as CIQAPPLICATIONEVENTS_EVENT_AFTER_XMLEXPORT = DISPID_APPLICATIONEVENTS_MIN + 737;
        /// the Excel SCODE is calculated as 2293 - 737 = 1556.
        /// </summary>
        [DispId(2293)]
        public void WorkbookAfterXmlExport(Xl.Workbook Wb, Xl.XmlMap Map, String Url, Xl.XlXmlExportResult Result)
        {
            ComWrapperHelperFunctions.SafeComRelease(Map);
            ComWrapperHelperFunctions.SafeComRelease(Wb);
        }
        #endregion

        #region Interop for .NET friends

        // Windows Events
        public event WindowActivateNativeDelegate WindowActivateNativeEvent;

        // Excel Application Level Events
        public event SheetSelectionTypeChangeDelegate SheetSelectionTypeChange;
        public event SelectionChangedDelegate SelectionChangedEvent;
        public event EditModeToggledDelegate EditModeToggled;

        /// <summary>
        /// Public entry point that raises SelectionChangedEvent first, then
        /// SheetSelectionTypeChange if the type changed. Both steps read Addin.Default without a
        /// null check, so calling this before the add-in is initialised throws
        /// NullReferenceException.
        /// </summary>
        public static void CheckSelection()
        {
            CheckSelectionChanged();
            CheckSheetSelectionTypeChange();
        }

        /// <summary>
        /// Classifies the current selection as Range, Chart, Object or None.
        /// SheetSelectionTypeChange is raised only when the result differs from the last classified
        /// type.
        /// </summary>
        private static void CheckSheetSelectionTypeChange()
        {
            //comments added to recognize these excel event raised for all cases including scenario manager
            //if user right clicks this event is being used internally to update excel - 
            //to show excel is processing context menu. Incase of scenario menu we dont want excel to be updated.
            if (Addin.Default.GlobalApplicationWapper_DoNotDispose == null)
            {
                return;
            }
            // Fixes several perf issues when no workbooks are open, such as opening the MELMEFEN pane.
            if (Addin.Default.ExcelInfo != null && !Addin.Default.GlobalApplicationWapper_DoNotDispose.HasActiveWorkbook())
            {
                return;
            }
            // Declared outside the using so the finally block below can dispose it.
            Chart activeChart = null;

            // Must wrap to avoid leaking.
            using (Selection selection = Addin.Default.GlobalApplicationWapper_DoNotDispose.Selection)
            {
                ChartObjects activeObject = null;
                ChartObject selectedObject = null;
                ShapeRange selectedShapeRange = null;

                try
                {
                    // Reset on every call so that a null selection yields None.
                    newType = ExcelSelectionType.None;

                    if (selection != null)
                    {
                        // The branch order decides ties: a range wins, then any chart that is
                        // found, then a shape range, and anything else counts as Object.
                        if (selection.IsXlRange())
                        {
                            newType = ExcelSelectionType.Range;
                        }
                        else if(Addin.Default.GlobalApplicationWapper_DoNotDispose.TryGetActiveChart(out activeChart) || 
                            selection.TryGetChartObjects(out activeObject) || 
                            selection.TryGetChartObject(out selectedObject))
                        {
                            // The || short-circuits, so only the first Try that succeeds fills its
                            // out value. The rest stay null, and the finally block disposes only
                            // what is non-null.
                            newType = ExcelSelectionType.Chart;
                        }
                        else if (selection.TryGetShapeRange(out selectedShapeRange))
                        {
                            using (selectedShapeRange)
                            {
                                // A shape range counts as Chart only if every shape in it is a
                                // chart; one shape of another type makes it Object. An empty shape
                                // range stays Chart.
                                newType = ExcelSelectionType.Chart; // Assume chart unless we find an object below

                                for (int i = 0; i < selectedShapeRange.Count; i++)
                                {
                                    using (Shape shape = selectedShapeRange[i])
                                    {
                                        if (shape.Type != FENDALIO.OfficeWrappers.OfficeWrapperEnums.ExcelShapeType.msoChart)
                                        {
                                            newType = ExcelSelectionType.Object;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            newType = ExcelSelectionType.Object;
                        }
                    }

                    // s_previousType is updated before the subscribers run, so a re-entrant call
                    // that finds the same type does not raise the event again.
                    if (newType != s_previousType)
                    {
                        s_previousType = newType;

                        if (Addin.Default.AppEvents.SheetSelectionTypeChange != null)
                            Addin.Default.AppEvents.SheetSelectionTypeChange(newType);
                    }
                }
                catch (COMException)
                {
                    // This will be hit if a second event is raised while another one is still in progress.  Just blindly ignore.
                }
                finally
                {
                    // This also runs after a COMException, so wrappers filled in before the
                    // failure are still disposed. Exceptions of other types propagate after this
                    // cleanup.
                    if (activeObject != null)
                    {
                        activeObject.Dispose();
                    }
                    if (selectedObject != null)
                    {
                        selectedObject.Dispose();
                    }
                    if(selectedShapeRange != null)
                    {
                        selectedShapeRange.Dispose();
                    }
                    if(activeChart != null)
                    {
                        activeChart.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Plain static flag without a lock. It blocks re-entry on the same thread, not concurrent
        /// calls from different threads.
        /// </summary>
        private static bool _inCheckSelectionChanged;

        private static void CheckSelectionChanged()
        {
            // W11 fixing event re-entering
            if (_inCheckSelectionChanged)
            {
                return;
            }

            try
            {
                // Set inside try so that finally always clears it. If it stayed true after a
                // subscriber threw, every later selection change would be skipped.
                _inCheckSelectionChanged = true;
                // AppEvents is null after Addin.Dispose, so this does nothing then.
                if (Addin.Default.AppEvents != null && Addin.Default.AppEvents.SelectionChangedEvent != null)
                {
                    Addin.Default.AppEvents.SelectionChangedEvent();
                }
            }
            finally
            {
                _inCheckSelectionChanged = false;
            }
        }

        private static void CheckEditModeToggled()
        {
            if (Addin.Default.AppEvents != null && Addin.Default.AppEvents.EditModeToggled != null)
            {
                Addin.Default.AppEvents.EditModeToggled();
            }
        }

        #endregion

        #region Win32 Native hooking

        private void SelectionHook(ref System.Windows.Forms.Message m)
        {

        }

        private void WindowMessageHook(ref System.Windows.Forms.Message m)
        {

        }

        #endregion
    }

    #endregion
}

/*
 * Tests the add-in's event layer against an Xl.Application whose state the tests set directly and
 * whose events they fire with RaiseEvent and a dispatch id. AddinTestBase gives each test an Excel
 * object with a workbook, the worksheet Sheet1 and the range $B$2 selected, starts the add-in on
 * its wrapper, and disposes Addin.Default afterwards. The tests check four things: handlers get
 * wrappers of the very same COM objects; a cancel flag that a subscriber sets through ref is
 * written back into the argument array Excel passed; CheckSelection's change and type events fire
 * as expected; and after Dispose no event arrives.
 */
using System;
using System.Collections.Generic;
using FENDALIO.ExcelWrappers;
using LanbeLio.Excel;
using Xunit;
using Office = Microsoft.Office.Core;
using Xl = Microsoft.Office.Interop.Excel;

// Addin.Default and the last selection type are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanbeLio.Excel.Tests
{
    /// <summary>
    /// Starts the add-in on a stand-in Excel with a workbook, an active worksheet and a selected range.
    /// </summary>
    public abstract class AddinTestBase : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Excel objects and a
        /// freshly started add-in.
        /// </summary>
        protected readonly Xl.Application _excel = new Xl.Application();
        protected readonly Xl.Worksheet _sheet = new Xl.Worksheet { Name = "Sheet1" };
        protected readonly Xl.Range _range = new Xl.Range { Address = "$B$2" };
        protected readonly Application _app;

        protected AddinTestBase()
        {
            _excel.ActiveWorkbook = new Xl.Workbook { Name = "Book1" };
            _excel.ActiveSheet = _sheet;
            _excel.Selection = _range;
            // _app wraps the same _excel that the tests change, so later changes to selection,
            // sheets or command bars are seen through it.
            _app = Application.CreateWrapper(_excel);
            Addin.InitializeDummyMELMEFENAddin(_app);
        }

        protected ApplicationEvents Events
        {
            get { return Addin.Default.AppEvents; }
        }

        public void Dispose()
        {
            Addin.Default.Dispose();
        }
    }

    public class ApplicationEventsTests : AddinTestBase
    {
        [Fact]
        public void StartAdvisesTheSinkOnExcel()
        {
            // The add-in's global wrapper must hold the exact Excel object passed in here.
            Assert.Same(_excel, Addin.Default.GlobalApplicationWapper_DoNotDispose.GetUnsafeApplication());
            Assert.NotNull(Addin.Default.ExcelInfo);
            int calculated = 0;
            Events.SheetCalculateEvent += sh => calculated++;

            _excel.RaiseEvent(1563, _sheet);

            // A count of 1 shows that this single raise reaches SheetCalculateEvent exactly once.
            Assert.Equal(1, calculated);
        }

        [Fact]
        public void SheetEventsReachSubscribersWithTheSameSheetAndRange()
        {
            List<string> arrived = new List<string>();
            // This gives "True/True" only when the wrappers hold the test's own sheet and range.
            // Events without a range pass null, so their second half is False, as in "Calculate
            // True/False".
            Func<Worksheet, Range, string> at = (sh, target) => (sh.GetUnsafeComObject() == _sheet) + "/" + (target?.GetUnsafeComObject() == _range);
            Events.SheetSelectionChangeEvent += (sh, target) => arrived.Add("SelectionChange " + at(sh, target));
            Events.SheetChangeEvent += (sh, target) => arrived.Add("Change " + at(sh, target));
            Events.SheetCalculateEvent += sh => arrived.Add("Calculate " + at(sh, null));
            Events.SheetActivateEvent += sh => arrived.Add("Activate " + at(sh, null));
            Events.SheetDeactivateEvent += sh => arrived.Add("Deactivate " + at(sh, null));

            // The five raises are made in the order the expected list is written, so each raise
            // must reach its own handler and no other.
            _excel.RaiseEvent(1558, _sheet, _range);
            _excel.RaiseEvent(1564, _sheet, _range);
            _excel.RaiseEvent(1563, _sheet);
            _excel.RaiseEvent(1561, _sheet);
            _excel.RaiseEvent(1562, _sheet);

            Assert.Equal(new[] { "SelectionChange True/True", "Change True/True", "Calculate True/False", "Activate True/False", "Deactivate True/False" }, arrived);
        }

        [Theory]
        [InlineData(1559)]
        [InlineData(1560)]
        public void ASubscribersCancelOfAClickGoesBackToExcel(int dispId)
        {
            // The array holds sheet, range and cancel flag. With no subscriber, the flag Excel
            // passed comes back false.
            object[] click = { _sheet, _range, false };
            _excel.RaiseEvent(dispId, click);
            Assert.False((bool)click[2]);

            // One lambda is subscribed to both the double-click and the right-click event, so it
            // cancels whichever dispatch id the theory raises. It cancels only when the wrappers
            // hold the test's sheet and range.
            ApplicationEvents.SheetBeforeDoubleClickDelegate cancel = (Worksheet sh, Range target, ref bool cancelled) =>
                cancelled = sh.GetUnsafeComObject() == _sheet && target.GetUnsafeComObject() == _range;
            Events.SheetBeforeDoubleClickEvent += cancel;
            Events.SheetBeforeRightClickEvent += new ApplicationEvents.SheetBeforeRightClickDelegate(cancel);
            _excel.RaiseEvent(dispId, click);

            Assert.True((bool)click[2]);
        }

        [Fact]
        public void NewWorkbookReachesItsSubscriberWithExcelsWorkbook()
        {
            Xl.Workbook book = new Xl.Workbook();
            object received = null;
            bool releaseOffered = false;
            // The handler gets the raw Xl.Workbook, not a wrapper, along with a ref flag that must
            // arrive true.
            Events.NewWorkbookEvent += (Xl.Workbook wb, ref bool doComRelease) =>
            {
                received = wb;
                releaseOffered = doComRelease;
                doComRelease = false;
            };

            _excel.RaiseEvent(1565, book);

            Assert.Same(book, received);
            Assert.True(releaseOffered);
        }

        [Fact]
        public void WorkbookEventsReachSubscribersWithTheWorkbookAndTheirCancelGoesBackToExcel()
        {
            Xl.Workbook book = new Xl.Workbook();
            List<object> arrived = new List<object>();
            Events.WorkbookOpenEvent += wb => arrived.Add(wb.GetUnsafeComObject());
            Events.WorkbookBeforeCloseEvent += (Workbook wb, ref bool cancel) =>
            {
                arrived.Add(wb.GetUnsafeComObject());
                cancel = true;
            };
            // Index 1 is the cancel flag that the close handler sets to true.
            object[] close = { book, false };

            _excel.RaiseEvent(1567, book);
            _excel.RaiseEvent(1570, close);

            // Both events must hand over wrappers of the same book.
            Assert.Equal(new object[] { book, book }, arrived);
            Assert.True((bool)close[1]);
        }

        [Fact]
        public void RaiseSheetBeforeRightClickGivesTheActiveSheetAndSelectedRangeOnly()
        {
            List<string> arrived = new List<string>();
            Events.SheetBeforeRightClickEvent += (Worksheet sh, Range target, ref bool cancel) =>
                arrived.Add(sh.GetUnsafeComObject().Name + "!" + target.GetUnsafeComObject().Address);

            // Only this first call passes a sheet and a range. The second has a ChartObject
            // selected, not a range, and the third has a chart as the active sheet, so neither
            // reaches the handler.
            Events.RaiseSheetBeforeRightClickEvent();
            _excel.Selection = new Xl.ChartObject();
            Events.RaiseSheetBeforeRightClickEvent();
            _excel.Selection = _range;
            _excel.ActiveSheet = new Xl.Chart();
            Events.RaiseSheetBeforeRightClickEvent();

            Assert.Equal(new[] { "Sheet1!$B$2" }, arrived);
        }

        [Fact]
        public void CheckSelectionRaisesTheSelectionTypeOnlyWhenItChanges()
        {
            Xl.Shape chart = new Xl.Shape { Type = Office.MsoShapeType.msoChart };
            Xl.Shape picture = new Xl.Shape { Type = Office.MsoShapeType.msoPicture };
            // The first check runs before subscribing, so counting starts from the empty-selection
            // state.
            _excel.Selection = null;
            ApplicationEvents.CheckSelection();
            int selectionChanges = 0;
            List<string> types = new List<string>();
            Events.SelectionChangedEvent += () => selectionChanges++;
            Events.SheetSelectionTypeChange += type => types.Add(type.ToString());

            // Expected types in order: Range; nothing for the repeated range; Object for mixed
            // chart and picture shapes; Chart; Object for a picture only; Chart; Object for a
            // hyperlink; Chart when every shape is a chart; None for no selection.
            foreach (object selection in new object[]
            {
                _range, _range,
                new Xl.DrawingObjects { ShapeRange = new Xl.ShapeRange(chart, picture) },
                new Xl.ChartObject(),
                new Xl.DrawingObjects { ShapeRange = new Xl.ShapeRange(picture) },
                new Xl.ChartObjects(),
                new Xl.Hyperlink(),
                new Xl.DrawingObjects { ShapeRange = new Xl.ShapeRange(chart, chart) },
                null,
            })
            {
                _excel.Selection = selection;
                ApplicationEvents.CheckSelection();
            }
            _excel.Selection = new Xl.Hyperlink();
            // A hyperlink is selected but a chart is active, and the type must become Chart.
            _excel.ActiveChart = new Xl.Chart();
            ApplicationEvents.CheckSelection();
            _excel.ActiveWorkbook = null;
            _excel.Selection = _range;
            ApplicationEvents.CheckSelection();

            // All 11 checks made after subscribing raise SelectionChangedEvent, even the repeated
            // range. The type event fires on only 9 of them, because the repeated range and the
            // final check without a workbook raise none.
            Assert.Equal(11, selectionChanges);
            Assert.Equal(new[] { "Range", "Object", "Chart", "Object", "Chart", "Object", "Chart", "None", "Chart" }, types);
        }

        [Fact]
        public void DisposeDisconnectsFromExcel()
        {
            int arrived = 0;
            ApplicationEvents events = Events;
            // The events object is kept from before Dispose, so the test checks that its handlers
            // are cut off from Excel, not just that Addin.Default changed.
            events.SheetSelectionChangeEvent += (sh, target) => arrived++;

            Addin.Default.Dispose();
            _excel.RaiseEvent(1558, _sheet, _range);

            Assert.Equal(0, arrived);
        }

        [Fact]
        public void EventsTheAddinOnlyReleasesRunWithoutError()
        {
            // These events have no subscriber-facing events here. The test passes only if raising
            // each one, with its full argument list, throws nothing.
            Xl.Workbook book = new Xl.Workbook();
            Xl.XmlMap map = new Xl.XmlMap();
            _excel.RaiseEvent(1572, book, false);
            _excel.RaiseEvent(1574, book);
            _excel.RaiseEvent(1575, book);
            _excel.RaiseEvent(1854, _sheet, new Xl.Hyperlink());
            _excel.RaiseEvent(2157, _sheet, new Xl.PivotTable());
            _excel.RaiseEvent(2160, book, new Xl.PivotTable());
            _excel.RaiseEvent(2161, book, new Xl.PivotTable());
            _excel.RaiseEvent(2289, book, Office.MsoSyncEventType.msoSyncEventDownloadInitiated);
            _excel.RaiseEvent(2290, book, map, "file:///map.xml", false, false);
            _excel.RaiseEvent(2291, book, map, false, Xl.XlXmlImportResult.xlXmlImportSuccess);
            _excel.RaiseEvent(2292, book, map, "file:///map.xml", false);
            _excel.RaiseEvent(2293, book, map, "file:///map.xml", Xl.XlXmlExportResult.xlXmlExportSuccess);
        }
    }
}

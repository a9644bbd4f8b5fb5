// Stand-in for Excel and its interop assembly Microsoft.Office.Interop.Excel, which cannot run or be had here.
// Plain classes with Excel's names and only the members the add-in calls, plus settable state so that the
// example and the tests can play the user. The events are Excel's for real: a connection point that calls
// every advised sink by DispId, as Excel does through IDispatch.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlApplicationInternational
    {
        xlDecimalSeparator = 3,
        xlThousandsSeparator = 4,
        xlListSeparator = 5
    }

    public enum XlXmlImportResult
    {
        xlXmlImportSuccess = 0
    }

    public enum XlXmlExportResult
    {
        xlXmlExportSuccess = 0
    }

    public class Application : IConnectionPointContainer
    {
        private readonly ApplicationEventsConnectionPoint _applicationEvents;

        public Application()
        {
            _applicationEvents = new ApplicationEventsConnectionPoint(this);
        }

        public bool UseSystemSeparators { get; set; } = true;

        /// <summary>
        /// Real Excel's International is a read-only indexed property filled from Excel's settings.
        /// Here it is a settable dictionary that holds only what the caller put in, and an unset
        /// key throws KeyNotFoundException.
        /// </summary>
        public Dictionary<XlApplicationInternational, object> International { get; } = new Dictionary<XlApplicationInternational, object>();

        public Workbook ActiveWorkbook { get; set; }

        public object ActiveSheet { get; set; }

        public Chart ActiveChart { get; set; }

        public object Selection { get; set; }

        public CommandBars CommandBars { get; } = new CommandBars();

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != ApplicationEventsConnectionPoint.DApplicationEvents)
            {
                throw new COMException("No connection point for " + riid, ApplicationEventsConnectionPoint.CONNECT_E_NOCONNECTION);
            }
            ppCP = _applicationEvents;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            // A real connection point container returns an enumerator here; this stub always
            // throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raises an application event on every advised sink by its DispId; by-ref arguments (Cancel) come back in args.
        /// </summary>
        public void RaiseEvent(int dispId, params object[] args)
        {
            _applicationEvents.Invoke(dispId, args);
        }
    }

    internal class ApplicationEventsConnectionPoint : IConnectionPoint
    {
        internal static readonly Guid DApplicationEvents = new Guid("00024413-0000-0000-C000-000000000046");
        internal const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly IConnectionPointContainer _container;
        private readonly Dictionary<int, object> _sinks = new Dictionary<int, object>();
        private int _lastCookie;

        internal ApplicationEventsConnectionPoint(IConnectionPointContainer container)
        {
            _container = container;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++_lastCookie;
            _sinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            if (!_sinks.Remove(dwCookie))
            {
                throw new COMException("Not advised: " + dwCookie, CONNECT_E_NOCONNECTION);
            }
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = DApplicationEvents;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = _container;
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }

        internal void Invoke(int dispId, object[] args)
        {
            foreach (object sink in new List<object>(_sinks.Values))
            {
                Type events = Array.Find(sink.GetType().GetInterfaces(), i => i.GUID == DApplicationEvents);
                MethodInfo handler = Array.Find(events.GetMethods(), m => m.GetCustomAttribute<DispIdAttribute>()?.Value == dispId);
                handler.Invoke(sink, args);
            }
        }
    }

    public class Workbook
    {
        public string Name { get; set; }
    }

    public class Worksheet
    {
        public string Name { get; set; }
    }

    public class Range
    {
        public string Address { get; set; }
    }

    public class Window
    {
        public string Caption { get; set; }
    }

    public class Chart
    {
    }

    public class ChartObject
    {
    }

    public class ChartObjects
    {
    }

    /// <summary>
    /// The selection when drawing objects (pictures, shapes) are selected.
    /// </summary>
    public class DrawingObjects
    {
        public ShapeRange ShapeRange { get; set; }
    }

    public class ShapeRange
    {
        private readonly Shape[] _shapes;

        public ShapeRange(params Shape[] shapes)
        {
            _shapes = shapes;
        }

        public int Count
        {
            get { return _shapes.Length; }
        }

        public Shape Item(object Index)
        {
            // Excel's ShapeRange.Item accepts either a 1-based number or a shape name. This stub
            // casts Index to int, so a name throws InvalidCastException.
            return _shapes[(int)Index - 1];
        }
    }

    public class Shape
    {
        public MsoShapeType Type { get; set; }
    }

    public class Hyperlink
    {
    }

    public class PivotTable
    {
    }

    public class XmlMap
    {
    }
}

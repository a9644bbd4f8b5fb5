using System;
using FENDALIO.ExcelWrappers;

namespace LanbeLio.Excel
{
    /// <summary>
    /// Holds the process-wide add-in state reached through Default. Default stays null until
    /// InitializeDummyMELMEFENAddin runs, and the static code in ApplicationEvents dereferences it
    /// without a null check.
    /// </summary>
    public class Addin : IDisposable
    {
        private static Addin _default;

        /// <summary>
        /// Excel application interface.  Use Sparingly!
        /// In 2007, we've seem to run into some cases where this interface disintegrates.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application _xlapp;

        public static Addin Default
        {
            get { return _default; }
        }

        private static object _lock = new object();

        /// <summary>
        /// Application event-handler delegates.
        /// </summary>
        private ApplicationEvents _appEvents;

        /// <summary>
        /// Interface to Excel function metadata.
        /// </summary>
        private ExcelInformation _xlInfo;

        /// <summary>
        /// Application wrapper to perform calls on.
        /// DONOTDISPOSE- This object calls raw GetApplication on first init and must remain alive for
        /// the entire duration of the MELMEFEN COM addin.
        /// </summary>
        private Application _appw;
        
        private Addin()
        {

            _appEvents = new ApplicationEvents();

        }

        /// <summary>
        /// Dummy application initializer for use in office formulas tests.
        /// </summary>
        /// <param name="app"></param>
        public static void InitializeDummyMELMEFENAddin(Application app)
        {
            // Default, its wrapper and its metadata are all in place before the sink is advised.
            // Excel may call handlers as soon as SetupConnection returns, and those handlers read
            // Addin.Default.
            _default = new Addin();
            _default._appw = app;
            _default._xlInfo = new ExcelInformation(app);
            _default._appEvents.SetupConnection(app.GetUnsafeApplication());
        }

        public ApplicationEvents AppEvents
        {
            get { return _appEvents; }
        }

        /// <summary>
        /// DONOTDISPOSE- This object calls raw GetApplication on first init and must remain alive for
        /// the entire duration of the MELMEFEN COM addin.
        /// </summary>
        public Application GlobalApplicationWapper_DoNotDispose
        {
            get { return _appw; }
        }

        public ExcelInformation ExcelInfo
        {
            get { return _xlInfo; }
        }

        #region IDisposable Members

        /// <summary>
        /// Only the event sink is unadvised here; the application wrapper stays alive. Afterwards
        /// AppEvents returns null.
        /// </summary>
        public void Dispose()
        {
            if (_appEvents != null)
            {
                _appEvents.Dispose();
                _appEvents = null;
            }

            
        }

        #endregion
    }
}

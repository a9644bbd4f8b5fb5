using System;
using System.Runtime.InteropServices;

namespace FENDALIO.ComWrappers
{
    public static class ComWrapperHelperFunctions
    {
        /// <summary>
        /// Releases a COM object; anything that is not a real COM object (or null) is left alone.
        /// </summary>
        public static void SafeComRelease(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }

    /// <summary>
    /// Base of the wrappers: holds one COM object and releases it once when disposed.
    /// </summary>
    /// <typeparam name="TComObject">The wrapped COM type.</typeparam>
    /// <typeparam name="TWrapper">The wrapper itself, made by CreateWrapper.</typeparam>
    public abstract class ComWrapper<TComObject, TWrapper> : IDisposable
        where TComObject : class
        where TWrapper : ComWrapper<TComObject, TWrapper>, new()
    {
        private TComObject _comObject;

        public static TWrapper CreateWrapper(TComObject comObject)
        {
            TWrapper wrapper = new TWrapper();
            wrapper._comObject = comObject;
            return wrapper;
        }

        /// <summary>
        /// The wrapped COM object (null once disposed).  Use Sparingly!  Do not release it.
        /// </summary>
        public TComObject GetUnsafeComObject()
        {
            return _comObject;
        }

        #region IDisposable Members

        public void Dispose()
        {
            ComWrapperHelperFunctions.SafeComRelease(_comObject);
            _comObject = null;
        }

        #endregion
    }
}

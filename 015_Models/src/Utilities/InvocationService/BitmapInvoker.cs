/*
 * Runs bitmap work on one dedicated thread, so WPF bitmap objects are created and used on the same
 * thread. A caller takes the lock, stores its request in the slot fields, signals _requestEvent
 * and blocks on _receiveEvent. The worker runs whichever slots are set, clears them, stores the
 * return value or caught exception in _result, and signals back. A stored exception is rethrown on
 * the calling thread. Dispose interrupts the worker, ending its loop.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Zendedex.ImageDifference
{
    public class BitmapInvoker : IDisposable
    {
        /// <summary>
        /// Only one request may be in flight at a time, because the slots and _result are single
        /// shared fields.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// The two auto-reset events pass control back and forth; each Set releases one waiting
        /// thread.
        /// </summary>
        private readonly AutoResetEvent _requestEvent = new AutoResetEvent( false );
        private readonly AutoResetEvent _receiveEvent = new AutoResetEvent( false );
        private readonly Thread _syncThread;

        private BitmapSourceHandle _sourceHandle;
        private Action<BitmapSource> _sourceAction;
        private Func<BitmapSource, object> _sourceFunc;

        private WriteableBitmapHandle _writeableHandle;
        private Action<WriteableBitmap> _writeableAction;
        private Func<WriteableBitmap, object> _writeableFunc;

        /// <summary>
        /// Slot for parameterless work, such as creating a new bitmap.
        /// </summary>
        private Func<object> _dynamicFunc;

        /// <summary>
        /// Holds the last return value or the exception from the last failed request. It is cleared
        /// only after an exception has been rethrown, not after a success.
        /// </summary>
        private object _result;

        /// <summary>
        /// Worker loop: it blocks until a request arrives, runs it, then signals completion. Slots
        /// are checked in a fixed order, but the lock means a caller has set only one of them.
        /// </summary>
        private void ConsumeInvocationQueue()
        {
            try
            {
                while ( true )
                {
                    _requestEvent.WaitOne();

                    try
                    {
                        if ( _sourceAction != null )
                        {
                            _sourceAction( _sourceHandle.BitmapSource );
                            _sourceAction = null;
                            _sourceHandle = null;
                        }
                        if ( _writeableAction != null )
                        {
                            _writeableAction( _writeableHandle.WriteableBitmap );
                            _writeableAction = null;
                            _writeableHandle = null;
                        }
                        if ( _sourceFunc != null )
                        {
                            _result = _sourceFunc( _sourceHandle.BitmapSource );
                            _sourceFunc = null;
                            _sourceHandle = null;
                        }
                        if ( _writeableFunc != null )
                        {
                            _result = _writeableFunc( _writeableHandle.WriteableBitmap );
                            _writeableFunc = null;
                            _writeableHandle = null;
                        }
                        if ( _dynamicFunc != null )
                        {
                            _result = _dynamicFunc();
                            _dynamicFunc = null;
                        }
                    }
                    catch ( ThreadAbortException )
                    {
                        throw;
                    }
                    catch ( Exception ex )
                    {
                        // On failure every slot is cleared so no leftover request runs on the next
                        // signal, and the exception becomes the result for the waiting caller.
                        _sourceAction = null;
                        _sourceFunc = null;
                        _sourceHandle = null;
                        _writeableAction = null;
                        _writeableFunc = null;
                        _writeableHandle = null;
                        _dynamicFunc = null;
                        _result = ex;
                    }
                    // Signalled after success and failure alike, so a caller whose request threw
                    // still wakes up.
                    _receiveEvent.Set();
                }
            }
            catch ( ThreadInterruptedException )
            {
            }
        }

        public BitmapInvoker()
        {
            // A new Thread is a foreground thread by default, so the process keeps running until
            // Dispose stops the worker.
            _syncThread = new Thread( (ThreadStart)ConsumeInvocationQueue );
            _syncThread.Start();
        }

        /// <summary>
        /// Runs action against the handle's BitmapSource on the worker thread and blocks until it
        /// finishes, rethrowing any exception it raised.
        /// </summary>
        public void Invoke( BitmapSourceHandle handle, Action<BitmapSource> action )
        {
            lock ( _syncRoot )
            {
                _sourceHandle = handle;
                _sourceAction = action;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if ( _result is Exception )
                {
                    // _result is cleared before throwing so the next call does not see the same
                    // exception again.
                    var temp = _result;
                    _result = null;
                    throw temp as Exception;
                }
            }
        }

        public void Invoke( WriteableBitmapHandle handle, Action<WriteableBitmap> action )
        {
            lock ( _syncRoot )
            {
                _writeableHandle = handle;
                _writeableAction = action;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if ( _result is Exception )
                {
                    var temp = _result;
                    _result = null;
                    throw temp as Exception;
                }
            }
        }

        /// <summary>
        /// Returns the func's result as object; callers cast it back, for example through dynamic.
        /// </summary>
        public object Invoke( BitmapSourceHandle handle, Func<BitmapSource, object> func )
        {
            lock ( _syncRoot )
            {
                _sourceHandle = handle;
                _sourceFunc = func;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if ( _result is Exception )
                {
                    var temp = _result;
                    _result = null;
                    throw temp as Exception;
                }

                return _result;
            }
        }

        public object Invoke( WriteableBitmapHandle handle, Func<WriteableBitmap, object> func )
        {
            lock ( _syncRoot )
            {
                _writeableHandle = handle;
                _writeableFunc = func;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if ( _result is Exception )
                {
                    var temp = _result;
                    _result = null;
                    throw temp as Exception;
                }

                return _result;
            }
        }

        /// <summary>
        /// Runs a parameterless factory on the worker thread; delegate covariance lets the
        /// Func&lt;BitmapSourceHandle&gt; sit in the Func&lt;object&gt; slot.
        /// </summary>
        public object Invoke( Func<BitmapSourceHandle> func )
        {
            lock ( _syncRoot )
            {
                _dynamicFunc = func;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if ( _result is Exception )
                {
                    var temp = _result;
                    _result = null;
                    throw temp as Exception;
                }

                return _result;
            }
        }

        /// <summary>
        /// Interrupting the worker while it waits raises ThreadInterruptedException, which the loop
        /// catches and then exits quietly.
        /// </summary>
        public void Dispose()
        {
            _syncThread.Interrupt();
        }
    }
}

/*
 * Links a WaitHandle to a CancellationTokenSource: a one-shot thread-pool wait cancels the source
 * when the handle is signalled, and Dispose unregisters that wait before disposing the source.
 */
namespace Obrabex.Sdx.Server.Utilities
{
   using System;
   using System.Threading;

   public class WaitHandleCancellation : IDisposable
   {
      public WaitHandleCancellation(WaitHandle handle)
      {
         // The callback ignores ObjectDisposedException, which covers a signal that arrives after
         // Dispose.
         _rh = ThreadPool.RegisterWaitForSingleObject(handle,
            (s, timeout) => { try { _source.Cancel(); } catch (ObjectDisposedException) { } }, 
            null, -1, true);

         // An already-signalled handle cancels the token before the constructor returns.
         if (handle.WaitOne(0))
         {
             _source.Cancel();
         }
      }

      public CancellationTokenSource Source
      {
         get { return _source; }
      }

      public CancellationToken Cancellation
      {
         get { return _source.Token; }
      }

      public void Dispose()
      {
         if (_rh != null)
            _rh.Unregister(null);
         if (_source != null)
            _source.Dispose();
      }

      private readonly RegisteredWaitHandle _rh;
      private readonly CancellationTokenSource _source = new CancellationTokenSource();
   }
}

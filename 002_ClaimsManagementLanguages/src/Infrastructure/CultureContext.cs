/*
 * Temporarily switches the current thread's culture and UI culture to one named culture, then
 * restores the previous pair on Dispose, so culture-dependent work can be wrapped in a using
 * block.
 */
using System;
using System.Globalization;
using System.Threading;

namespace ClaimsManagement.Languages.Infrastructure
{
    public class CultureContext : IDisposable
    {
        private readonly CultureInfo _originalCulture;
        private readonly CultureInfo _originalUiCulture;

        public CultureContext(string culture)
        {
            // Captured before the switch so Dispose can write them back; nested contexts unwind
            // correctly only if disposed in reverse order.
            _originalCulture = CultureInfo.CurrentCulture;
            _originalUiCulture = CultureInfo.CurrentUICulture;

            // An unknown culture name throws here, leaving the thread's cultures unchanged.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            Thread.CurrentThread.CurrentCulture = _originalCulture;
            Thread.CurrentThread.CurrentUICulture = _originalUiCulture;
        }
    }
}

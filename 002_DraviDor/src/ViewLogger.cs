/*
 * Holds the one process-wide logger; Logger is null until Init runs, and a second Init throws
 * instead of replacing it.
 */
using System;
using DraviDor.Logging;
using DraviDor.Model;

namespace DraviDor
{
    public static class ViewLogger
    {
        private static ILogger _logger;

        public static ILogger Logger
        {
            get { return _logger; }
        }

        public static void Init(ILogger logger)
        {
            if (_logger != null)
            {
                throw new InvalidOperationException("ViewLogger is already initialized");
            }

            _logger = logger;
        }
    }
}

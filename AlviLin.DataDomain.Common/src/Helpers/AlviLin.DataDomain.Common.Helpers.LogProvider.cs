/*
 * Sends logger output for each DbContext type to a callback the caller supplies.
 * CreateOrModifyLoggerForDbContext, under a lock, finds or creates the one provider for the type,
 * overwrites its callback and filter, and registers it with a logger factory only the first time
 * that factory is seen. Loggers hold their provider rather than copies of its delegates, so each
 * message uses the callback and filter current when it is written, including loggers made before a
 * swap.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace AlviLin.DataDomain.Common.Helpers
{
    /// <summary>
    /// Keeps one logger provider per DbContext type. The provider is added to the context's logger
    /// factory once; later calls for the same type only swap its callback and filter.
    /// </summary>
    public static class LogProvider
    {
        /// <summary>
        /// Static, so every call in the process shares one provider per type; all access goes
        /// through the lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<Type, DbContextLoggerProvider> Providers = new Dictionary<Type, DbContextLoggerProvider>();

        public static void CreateOrModifyLoggerForDbContext(
            Type dbContextType,
            ILoggerFactory loggerFactory,
            Action<string> logger,
            Func<string, LogLevel, bool> filter)
        {
            lock (Providers)
            {
                if (!Providers.TryGetValue(dbContextType, out var provider))
                {
                    provider = new DbContextLoggerProvider();
                    Providers.Add(dbContextType, provider);
                }
                provider.Logger = logger;
                provider.Filter = filter;
                // HashSet.Add returns false for a factory already held, so a repeat call never
                // adds the provider to the same factory again and a message is not logged once per
                // registration.
                if (provider.Factories.Add(loggerFactory))
                {
                    loggerFactory.AddProvider(provider);
                }
            }
        }

        private class DbContextLoggerProvider : ILoggerProvider
        {
            public Action<string> Logger { get; set; }
            public Func<string, LogLevel, bool> Filter { get; set; }
            public HashSet<ILoggerFactory> Factories { get; } = new HashSet<ILoggerFactory>();

            public ILogger CreateLogger(string categoryName) => new DbContextLogger(this, categoryName);

            public void Dispose()
            {
            }
        }

        private class DbContextLogger : ILogger
        {
            private readonly DbContextLoggerProvider _provider;
            private readonly string _category;

            public DbContextLogger(DbContextLoggerProvider provider, string category)
            {
                _provider = provider;
                _category = category;
            }

            /// <summary>
            /// With no filter set, every level reads as disabled and nothing is logged.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => _provider.Filter?.Invoke(_category, logLevel) ?? false;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (IsEnabled(logLevel))
                {
                    // The message text is built only after the filter passes it.
                    _provider.Logger?.Invoke(formatter(state, exception));
                }
            }

            public IDisposable BeginScope<TState>(TState state) => null;
        }
    }
}

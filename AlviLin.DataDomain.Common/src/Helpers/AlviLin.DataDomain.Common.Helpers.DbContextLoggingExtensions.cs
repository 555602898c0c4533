/*
 * Routes Entity Framework Core log output from a DbContext to a caller-supplied string sink. Both
 * overloads fetch the ILoggerFactory from the context's internal service provider and pass it to
 * LogProvider.CreateOrModifyLoggerForDbContext, together with the context's runtime type, the sink
 * and a predicate over category name and level. One overload takes that predicate directly, and
 * the other builds it from a LoggingCategories value.
 */
using AlviLin.DataDomain.Common.Models.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace AlviLin.DataDomain.Common.Helpers
{
    public static class DbContextLoggingExtensions
    {
        public static void ConfigureLogging(
            this DbContext db,
            Action<string> logger,
            Func<string, LogLevel, bool> filter)
        {
            // This is the context's internal service provider, where EF Core resolves its logging
            // services.
            var dbInfrastructure = db.GetInfrastructure<IServiceProvider>();
            // A missing registration gives null, and that null is passed on unchanged.
            var dbLoggerFactory = (ILoggerFactory)dbInfrastructure.GetService(typeof(ILoggerFactory));
            // GetType gives the concrete derived context type, not DbContext.
            LogProvider.CreateOrModifyLoggerForDbContext(db.GetType(), dbLoggerFactory, logger, filter);
        }

        public static void ConfigureLogging(
            this DbContext db,
            Action<string> logger,
            LoggingCategories categories = LoggingCategories.All)
        {
            var dbInfrastructure = db.GetInfrastructure<IServiceProvider>();
            var dbLoggerFactory = (ILoggerFactory)dbInfrastructure.GetService(typeof(ILoggerFactory));
            // Any category value other than SQL or All configures nothing.
            if (categories == LoggingCategories.SQL)
            {
                // The filter matches whole category names only and ignores the log level, so only
                // command, query and update output is forwarded.
                List<string> SqlCategories = new List<string>() {
                    LoggerCategory<Microsoft.EntityFrameworkCore.DbLoggerCategory.Database.Command>.Name,
                    LoggerCategory<Microsoft.EntityFrameworkCore.DbLoggerCategory.Query>.Name,
                    LoggerCategory<Microsoft.EntityFrameworkCore.DbLoggerCategory.Update>.Name };
                // For example, a message in "Microsoft.EntityFrameworkCore.Database.Command"
                // passes, but one in "Microsoft.EntityFrameworkCore.Database.Connection" is
                // dropped.
                LogProvider.CreateOrModifyLoggerForDbContext(db.GetType(), dbLoggerFactory, logger, (c, l) => SqlCategories.Contains(c));
            }
            else if (categories == LoggingCategories.All)
            {
                // This predicate accepts every category at every level.
                LogProvider.CreateOrModifyLoggerForDbContext(db.GetType(), dbLoggerFactory, logger, (c, l) => true);
            }
        }
    }
}

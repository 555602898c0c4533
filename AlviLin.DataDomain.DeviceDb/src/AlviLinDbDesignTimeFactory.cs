/*
 * Gives EF Core design-time tools, such as migrations, a DeviceDataContext built from a fixed path
 * instead of the application's startup configuration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;

namespace AlviLin.DataDomain.DeviceDb
{
    public class AlviLinDbDesignTimeFactory :
        IDesignTimeDbContextFactory<DeviceDataContext>
    {

        private string _migrationDBPath = "migration.db";

        public AlviLinDbDesignTimeFactory()
        {

        }

        public DeviceDataContext CreateDbContext(string[] args)
        {
            // The tool arguments are ignored, and each call returns a new context built on the
            // same path.
            return new DeviceDataContext(_migrationDBPath);
        }

    }

}

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace AlviLin.DataDomain.DeviceDb.Migrations
{
    [DbContext(typeof(DeviceDataContext))]
    [Migration("20200121235559_Initial")]
    public partial class Initial : Migration
    {
    }
}

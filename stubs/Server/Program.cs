// Stand-in for the app's backend: starts the server of ServerApp on 127.0.0.1.
// Usage: dotnet run --project stubs/Server -- [--Port 5080] [--DataFolder dir] [--Seed seed.json]
namespace AlviLin.Stubs.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerApp.Create(args).Run();
        }
    }
}

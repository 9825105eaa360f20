// Interim, until src/StoreService/** compiles (it needs every integration's sync class): the two
// fields of StoreService.Program that the ElbeviaWeb files read. Delete this file when the
// csproj's Compile Remove line for src\StoreService goes.
namespace StoreService
{
    static class Program
    {
        public static string Token = "";
        public static string CompanyName = "";
    }
}

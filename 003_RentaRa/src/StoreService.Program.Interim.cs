// Interim, until src/StoreService/** compiles (it needs SettingForm and every page): the two
// fields of StoreService.Program that the ElbeviaWeb page reads. Delete this file when the
// csproj's Compile Remove line for src\StoreService goes.
namespace StoreService
{
    static class Program
    {
        static public string Token = "";
        static public string CompanyName = "";
    }
}

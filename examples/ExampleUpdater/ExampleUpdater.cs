/*
 * Entry point of the example updater; hands the example type and Root type to InitUpdater.
 */
namespace Example
{
    public static class ExampleUpdater
    {
        [STAThread]
        public static void Main()
        {
            WinFormsLibrary.Lib.Program.InitUpdater(Root.TYPE, typeof(Root));
        }
    }
}

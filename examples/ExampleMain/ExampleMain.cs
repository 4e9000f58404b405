/*
 * Entry point of the example main program; passes its arguments, type and Root and Form types to
 * InitMain.
 */
namespace Example
{
    public static class ExampleMain
    {
        [STAThread]
        public static void Main(string[] args)
        {
            WinFormsLibrary.Lib.Program.InitMain(args, Root.TYPE, typeof(Root), typeof(Form));
        }
    }
}

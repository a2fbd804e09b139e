// Starts a unit stand-in: UnitStub.exe D2|M2 COMn (in the folder the program runs from).
using System;
using System.Threading;

namespace Stubs
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 2 || (args[0] != "D2" && args[0] != "M2"))
			{
				Console.Error.WriteLine("usage: UnitStub.exe D2|M2 COMn");
				return 2;
			}
			UnitStub unit = args[0] == "D2" ? (UnitStub)new D2Unit(args[1]) : new M2Unit(args[1]);
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e) { e.Cancel = true; stop.Set(); };
			unit.Start();
			Console.WriteLine("{0} stand-in on {1}; Ctrl+C ends it", args[0], args[1]);
			stop.WaitOne();
			unit.Dispose();
			return 0;
		}
	}
}

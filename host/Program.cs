using System;

namespace Host
{
	/// <summary>
	/// The start: plays level N with random seed SEED, reading commands from standard input, one a
	/// line, and printing the board after each. Usage: Host N [SEED]
	/// </summary>
	public static class Program
	{
		public static int Main (string[] args)
		{
			int nLevel = args.Length > 0 ? int.Parse (args [0]) : 1;
			int nSeed = args.Length > 1 ? int.Parse (args [1]) : 0;
			GameHost host = GameHost.Start (nLevel, nSeed);
			Console.Write (host.Show ());
			string strLine;
			while ((strLine = Console.ReadLine ()) != null) {
				Console.WriteLine ("> " + strLine);
				try {
					if (!host.Execute (strLine)) {
						break;
					}
				} catch (ArgumentException e) {
					Console.WriteLine ("error: " + e.Message);
					continue;
				} catch (IndexOutOfRangeException) {
					Console.WriteLine ("error: missing arguments");
					continue;
				} catch (FormatException) {
					Console.WriteLine ("error: a number was expected");
					continue;
				}
				Console.Write (host.Show ());
			}
			return 0;
		}
	}
}

// The start: a console program that plays Android's part for the app, and no more. It chooses the
// app's data folder, sets the preferences given with --pref KEY=VALUE, starts the app as Android
// starts it (the Application, then the launcher activity) and shows the page on top as text after
// each step. It reads one command a line from standard input:
//   tap TEXT | type FIELD TEXT | pick FIELD ITEM | answer TEXT | back | sleep | resume | wait SECONDS | quit
// A FIELD of several words is written in double quotes.
using System;
using System.Collections.Generic;
using System.IO;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "data");
			var prefs = new Dictionary<string, string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--pref" && i + 1 < args.Length)
				{
					string kv = args[++i];
					int eq = kv.IndexOf('=');
					if (eq <= 0)
					{
						Console.Error.WriteLine("--pref takes KEY=VALUE, not " + kv);
						return 2;
					}
					prefs[kv.Substring(0, eq)] = kv.Substring(eq + 1);
				}
				else if (args[i].StartsWith("-"))
				{
					Console.Error.WriteLine("usage: Host [DATA_FOLDER] [--pref KEY=VALUE]...");
					return 2;
				}
				else dataFolder = Path.GetFullPath(args[i]);
			}

			var phone = new Phone(dataFolder, prefs);
			try
			{
				Console.WriteLine(phone.Start());
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#")) continue;
					if (line == "quit") break;
					Console.WriteLine("> " + line);
					Console.WriteLine(phone.Do(line));
					if (phone.Finished)
					{
						Console.WriteLine("[the app has closed]");
						break;
					}
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("[the app stopped: " + e + "]");
				return 1;
			}
		}
	}
}

// The host program: boots the game and runs its frames in real time until it quits or the given seconds pass.
// Like a player at the start, it taps "guest" on the intro and names a new pilot ("--name", default "Pilot").
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			float seconds = float.PositiveInfinity;
			string data = null;
			string name = "Pilot";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--seconds":
						seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
						break;
					case "--data":
						data = args[i + 1];
						break;
					case "--name":
						name = args[i + 1];
						break;
				}
			}
			using (var host = new GameHost(data))
			{
				try
				{
					host.Boot();
					Stopwatch clock = Stopwatch.StartNew();
					host.RunUntil(() =>
					{
						Thread.Sleep(Math.Max(0, (int)(Time.time * 1000f - clock.ElapsedMilliseconds)));
						Play(name);
						return EngineLoop.QuitRequested;
					}, seconds);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					return 1;
				}
			}
			return 0;
		}

		static bool ms_tapped;

		static void Play(string name)
		{
			ms_tapped = ms_tapped || GameHost.Press("GuestButton");
			NicknamePrompt prompt = GameHost.Find<NicknamePrompt>();
			if (prompt != null && prompt.GetComponentInChildren<InputField>().text == "")
			{
				GameHost.Press("MaleButton");
				prompt.GetComponentInChildren<InputField>().text = name;
				GameHost.Press("ConfirmButton");
			}
		}
	}
}

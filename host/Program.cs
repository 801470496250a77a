// The host program: boots the game and runs its frames in real time until it quits or the given seconds pass.
// Like a player at the start, it taps "guest" on the intro and names a new pilot ("--name", default "Pilot").
using System;
using System.Globalization;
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
					host.Speed = 1f;
					host.Boot();
					host.RunUntil(() =>
					{
						Play(name);
						return EngineLoop.QuitRequested;
					}, seconds);
					Debug.Log("Host: " + GameHost.Scene + " after " + Time.time.ToString("0") + " s: pilot " + PlayerData.nickname + ", level " + PlayerData.playerLevel
						+ ", credits " + PlayerData.softCurrency + ", celestium " + PlayerData.hardCurrency + ", rating " + PlayerData.rating);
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
		static NicknamePrompt ms_prompt;

		// A tap waits a frame after its screen shows (its Start has run by then).
		static void Play(string name)
		{
			ms_tapped = ms_tapped || GameHost.Press("GuestButton");
			NicknamePrompt prompt = ms_prompt;
			ms_prompt = GameHost.Find<NicknamePrompt>();
			if (prompt != null && prompt == ms_prompt && prompt.GetComponentInChildren<InputField>().text == "")
			{
				GameHost.Press("MaleButton");
				prompt.GetComponentInChildren<InputField>().text = name;
				GameHost.Press("ConfirmButton");
			}
		}
	}
}

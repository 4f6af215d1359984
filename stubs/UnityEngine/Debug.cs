using System;

// Stand-in for the game engine's UnityEngine: the two members the library calls, to the console.
namespace UnityEngine {
	public static class Debug {
		public static void Log(string message) {
			Console.WriteLine(message);
		}

		public static void LogWarning(string message) {
			Console.WriteLine(message);
		}
	}
}

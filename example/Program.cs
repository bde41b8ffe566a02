using System;

namespace Example
{
    /// <summary>Starts the game's sample with the Codex loaded, then runs one command per line of
    /// standard input and prints the screen after each.</summary>
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var host = Host.Launch();
            Console.WriteLine(host.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(host.Run(line.Trim()));
            }
        }
    }
}

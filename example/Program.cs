/*
 * Reads standard input one line at a time and hands each line to a single GameHost as a command,
 * stopping when input ends.
 */
using System;

namespace ExampleHost
{
    public static class Program
    {
        public static void Main()
        {
            var host = new GameHost();
            string line;
            while ((line = Console.ReadLine()) != null)
                host.Run(line);
        }
    }
}

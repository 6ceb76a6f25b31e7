/*
 * Console entry point that runs manifest generation once, prints any exception message and returns
 * a process exit code.
 */
using System;
using Microsoft.Win32;
using System.Threading;

namespace InPrintManifestGenerator
{
    class Program
    {
        static int Main()
        {
            int exitCode = 0;
            try
            {
                Console.WriteLine("Generating manifest...");
                ManifestGenerator myManifest = new ManifestGenerator();
            }
            catch (Exception e)
            {
                // On failure the message stays readable for ten seconds before done is printed.
                Console.WriteLine(e.Message);
                Thread.Sleep(10000);
                exitCode = 1;
            }
            Console.WriteLine("done");
            // Returns 1 when an exception was caught, else 0.
            return exitCode;
        }
    }
}

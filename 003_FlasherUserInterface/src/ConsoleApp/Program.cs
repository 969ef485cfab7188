/*
 * Runs one flashing job from the command line and turns its outcome into an exit code. It checks
 * the file, asks FlasherFlow which processor the file targets and starts the flow. It then polls
 * the reported progress until it reaches its end, equals the refusal value 101, a no-response code
 * appears, or no progress event arrives for 30 seconds. The exit code is 0 on success and 1 to 5
 * for the failure found.
 */
using Flasher_UserInterface.WorkFlowEngine;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Flasher_UserInterface.ConsoleApp
{
    /// <summary>
    /// Flashes a hex file from the command line.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Loop card progress ends at 50; 101 reports a refusal; the timeout counts milliseconds
        /// since the last progress event.
        /// </summary>
        private const int LoopCardProgressMax = 50;
        private const int PanelRefused = 101;
        private const int NoProgressTimeout = 30000;

        /// <summary>
        /// Method -> Flash the hex file named by the first argument through FlasherFlow.
        /// </summary>
        /// <param name="args"> Send the command line arguments </param>
        /// <returns> 0 on success, else non-zero </returns>
        public int CmdFlasher(string[] args)
        {
            if (args.Length == 0 || !File.Exists(args[0]))
            {
                Console.WriteLine("Hex file not found: " + (args.Length == 0 ? "no file given" : args[0]));
                return 1;
            }

            FlasherFlow flasherFlow = new FlasherFlow();
            string proName = flasherFlow.GetProcessorName(args[0]);
            if (proName == "Invalid")
            {
                Console.WriteLine("The hex file is invalid: " + args[0]);
                return 2;
            }

            // For other processors the end is index 13 of the hex info list.
            int progressMax = (proName == "LoopCard") ? LoopCardProgressMax : (int)flasherFlow.GetHexInfo()[13];
            int lastProgress = 0;
            Stopwatch sinceProgress = Stopwatch.StartNew();
            // Reset before subscribing, so a value left from an earlier run cannot end the wait at
            // once.
            flasherFlow.DataProgress = 0;
            flasherFlow.FlasherProgressChanged += (sender, e) =>
            {
                // Each progress event restarts the timeout, so only a stall, not a long job, fails
                // with code 5.
                sinceProgress.Restart();
                if (flasherFlow.DataProgress != PanelRefused)
                {
                    Console.WriteLine("Programming " + proName + ": " + flasherFlow.DataProgress + " of " + progressMax);
                }
            };
            Console.WriteLine("Programming " + proName + ": " + Path.GetFileName(args[0]));
            flasherFlow.FlasherWorkFlow(true);

            // The refusal check matters when progressMax is above 101; without it, waiting for the
            // end would run until the timeout.
            while (lastProgress < progressMax && lastProgress != PanelRefused && flasherFlow.NoResponse == 0
                && sinceProgress.ElapsedMilliseconds < NoProgressTimeout)
            {
                Thread.Sleep(100);
                lastProgress = flasherFlow.DataProgress;
            }

            // No-response is checked first, so it decides the exit code even when progress also
            // reached its end.
            if (flasherFlow.NoResponse != 0)
            {
                Console.WriteLine("Programming failed: " + NoResponseText(flasherFlow.NoResponse));
                return 3;
            }
            if (lastProgress == PanelRefused)
            {
                Console.WriteLine("Programming failed: the panel is in commission mode");
                return 4;
            }
            if (lastProgress < progressMax)
            {
                Console.WriteLine("Programming failed: no response from the panel");
                return 5;
            }
            Console.WriteLine("Programming completed");
            return 0;
        }

        /// <summary>
        /// Codes other than 1 to 3 get the generic text.
        /// </summary>
        private static string NoResponseText(int noResponse)
        {
            switch (noResponse)
            {
                case 1:
                    return "panel not connected";
                case 2:
                    return "panel disconnected";
                case 3:
                    return "no response from the panel";
                default:
                    return "programming failed";
            }
        }
    }
}

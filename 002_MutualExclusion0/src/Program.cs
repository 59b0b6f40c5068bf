/*
 * Two tasks run matching loops that alternate a random "fishing" pause with a stay in a critical
 * section, sharing one static counter with no lock. Each line is prefixed with that counter, and a
 * red warning prints when a loop enters while the other is inside. Main starts both and waits for
 * them.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace MutualExclusion0
{
    class Program
    {
        static Random rand = new Random();
        /// <summary>
        /// Next(minSleep, maxSleep) excludes the upper bound, so each pause lasts 500 to 999 ms.
        /// </summary>
        private static int minSleep = 500 /* ms */;
        private static int maxSleep = 1000 /* ms */;
        // variable to hold the number of processes in the critical section
        private static int criticalSectionCount = 0;

        /// <summary>
        /// Runs the given number of fish-then-enter rounds; zero or fewer runs none.
        /// </summary>
        static void Eskimo1(int iterations)
        {
            for (int i = 0; i < iterations; i++)
            {
                Console.WriteLine($"{criticalSectionCount}: Eskimo 1 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 has finished fishing");

                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 is going to the critical section");
                // Prefix increment prints the count after entry: 1 when alone, 2 when the other
                // loop is already inside.
                Console.WriteLine($"{++criticalSectionCount}:Eskimo 1 is in the critical section");

                if (criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.ResetColor();
                }

                Thread.Sleep(rand.Next(minSleep, maxSleep));
                // The counter drops before printing, so leaving alone shows 0.
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");
            }
        }

        /// <summary>
        /// Mirrors Eskimo1 with its own messages on the same counter.
        /// </summary>
        static void Eskimo2(int iterations)
        {
            for (int i = 0; i < iterations; i++)
            {
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has finished fishing");

                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 is goint to the critical section");
                Console.WriteLine($"{++criticalSectionCount}:Eskimo 2 is in the critical section");

                // detecting a collision
                if (criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.ResetColor();
                }

                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");
            }
        }

        static void Main(string[] args)
        {
            var iterations = 10;

            var task1 = Task.Factory.StartNew(() => Eskimo1(iterations));
            var task2 = Task.Factory.StartNew(() => Eskimo2(iterations));

            // Waiting on both keeps Main, and the process, from ending before either loop
            // finishes.
            task1.Wait(); task2.Wait();
            }
    }
}

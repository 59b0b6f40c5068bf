/*
 * Runs two tasks that each loop through a fishing delay and then a guarded section, using one
 * volatile flag per side and a shared counter to show whether both are inside at once. Each side
 * spins until the other's flag is 0, sleeps, and only then raises its own, so both can pass the
 * spin before either flag is set. A counter above 1 is reported in red and ends that side's loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MutualExclusion2
{
    class Program
    {
        /// <summary>
        /// Both tasks draw from this one generator; Next excludes maxSleep, so every delay is 10 to
        /// 14 ms.
        /// </summary>
        private static Random rand = new Random(Thread.CurrentThread.ManagedThreadId);
        private static int minSleep = 10;
        private static int maxSleep = 15;

        private static int criticalSectionCount = 0; // if set to 2 causes a collision

        /// <summary>
        /// Each flag is written only by its own Eskimo method and read by the other's spin loop; 1
        /// means inside.
        /// </summary>
        private static volatile int E1IsInCriticalSection = 0;
        private static volatile int E2IsInCriticalSection = 0;
        static void Eskimo1(int iterations)
        {
            for (int i = 0; i < iterations; i++)
            {
                Console.WriteLine($"{criticalSectionCount}: Eskimo 1 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));

                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 has finished fishing");
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 is going to the critical section"); 

                // Busy-waits without yielding, and the sleep comes after the check, so Eskimo 2
                // can enter during that sleep.
                while (E2IsInCriticalSection == 1) { }

                Thread.Sleep(rand.Next(minSleep,maxSleep));
                E1IsInCriticalSection = 1;

                Console.WriteLine($"{++criticalSectionCount}:Eskimo 1 is in the critical section");
                // Example: if Eskimo 2 already raised the count to 1, this increment gives 2 and
                // this branch runs.
                if (criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.ResetColor();
                    // This leaves the critical section and the loop, so the other Eskimo can finish.
                    Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");
                    E1IsInCriticalSection = 0;
                    break;
                }
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");

                E1IsInCriticalSection = 0;

            }
        }

        static void Eskimo2(int iterations)
        {
            for (int i =0; i<iterations; i++){
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));

                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has finished fishing");
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 is goint to the critical section");

                while (E1IsInCriticalSection == 1) 
                { 
                    
                }
                Thread.Sleep(rand.Next(minSleep,maxSleep));

                E2IsInCriticalSection = 1;
             
                Console.WriteLine($"{++criticalSectionCount}:Eskimo 2 is in the critical section");

                if (criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.ResetColor();
                    // Undoing the increment and clearing the flag before break releases Eskimo 1's
                    // spin loop and returns the count to its earlier value.
                    Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");
                    E2IsInCriticalSection = 0;
                    break;
                }
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");

                E2IsInCriticalSection = 0;
            }
        }

        static void Main(string[] args)
        {
            int iterations = 100;

            var t1 = Task.Factory.StartNew(() => Eskimo1(iterations));
            var t2 = Task.Factory.StartNew(() => Eskimo2(iterations));
            // Both waits keep Main alive until both loops end, including after a collision break.
            t1.Wait();
            t2.Wait();
        }
    }
}

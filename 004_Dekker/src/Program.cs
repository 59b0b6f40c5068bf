/*
 * Runs two tasks that each alternate between a random pause and a critical section, coordinating
 * entry through one flag per task and a shared turn variable. Each task raises its flag and waits
 * while the other's flag is set. If the turn belongs to the other task, it lowers its flag and
 * spins until the turn comes back. A shared counter is raised on entry and lowered on exit, and a
 * value above 1 after entry ends that task with a collision message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dekker
{
    class Program
    {
        /// <summary>
        /// One instance, seeded with the id of the thread running the static initializer, is used
        /// by both tasks.
        /// </summary>
        static Random rand = new Random(Thread.CurrentThread.ManagedThreadId);
        /// <summary>
        /// Random.Next excludes the upper bound, so each pause lasts 20 to 49 ms.
        /// </summary>
        static int minSleep = 20;
        static int maxSleep = 50;
        /// <summary>
        /// Holds how many tasks are inside the critical section right now.
        /// </summary>
        static int criticalSectionCount = 0;
        /// <summary>
        /// Volatile makes every read fetch the current value, so the spin loops see the other
        /// task's writes; 1 means wants or holds the section, 0 means out.
        /// </summary>
        static volatile int E1IsInCriticalSection = 0;
        static volatile int E2IsInCriticalSection = 0;
        /// <summary>
        /// Decides who yields when both flags are 1; starting at 1 lets Eskimo 1 win the first
        /// contention.
        /// </summary>
        static volatile int WhoseTurn = 1;
        
        static void Eskimo1(int iterations)
        {           
            for(int i = 0; i<iterations; i++)
            {
                Console.WriteLine($"{criticalSectionCount}: Eskimo 1 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 has finished fishing");
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 is going to the critical section");
                E1IsInCriticalSection = 1;
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                
                // Example: both flags are 1 and WhoseTurn is 1, so Eskimo 1 keeps looping here
                // while Eskimo 2 drops its flag, which lets this loop exit.
                while (E2IsInCriticalSection != 0)
                {
                    if (WhoseTurn == 2) 
                    {
                        Console.WriteLine("E1: I give up until critical section would by free...");
                        E1IsInCriticalSection = 0;
                        while (WhoseTurn == 2)
                        {
                            
                        }
                        E1IsInCriticalSection = 1;
                    }
                }

                Console.WriteLine($"{++criticalSectionCount}:Eskimo 1 is in the critical section");
                // The flag is cleared before returning so the other task is not left waiting on
                // it; the remaining iterations are skipped.
                if(criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");
                    E1IsInCriticalSection = 0;
                    return;
                }

                Thread.Sleep(rand.Next(minSleep, maxSleep));
                // The turn is handed over before the flag drops, so a waiting Eskimo 2 can leave
                // its inner spin.
                WhoseTurn = 2;
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");
                E1IsInCriticalSection = 0;
            }
        }
        static void Eskimo2(int iterations)
        {
            for (int i = 0; i < iterations; i++)
            {
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has finished fishing");
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 is goint to the critical section");
                E2IsInCriticalSection = 1;
                Thread.Sleep(rand.Next(minSleep, maxSleep));

                // Mirrors Eskimo1, with the turn value 1 meaning Eskimo 2 must yield.
                while (E1IsInCriticalSection != 0)
                {
                    if (WhoseTurn == 1)
                    {
                        Console.WriteLine("E2: I give up until critical section would by free...");
                        E2IsInCriticalSection = 0;
                        while (WhoseTurn == 1)
                        {

                        }
                        E2IsInCriticalSection = 1;
                    }
                }

                Console.WriteLine($"{++criticalSectionCount}:Eskimo 2 is in the critical section");

                if (criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");
                    E2IsInCriticalSection = 0;
                    return;
                }

                Thread.Sleep(rand.Next(minSleep, maxSleep));
                WhoseTurn = 1;
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");
                E2IsInCriticalSection = 0;

            }

        }
        static void Main(string[] args)
        {
            int iterations = 100;
            var Eskimo1Thred = Task.Factory.StartNew(() => Eskimo1(iterations));
            var Eskimo2Thread = Task.Factory.StartNew(() => Eskimo2(iterations));
            // Waiting on both tasks keeps the process alive until each loop finishes or returns
            // early.
            Eskimo1Thred.Wait();
            Eskimo2Thread.Wait();
        }
    }
}
